/*
 * Keeps a running total of reward points waiting to be shown, and holds an animation that floats a
 * points view in a window overlay. Show adds to the total, first resetting it to 0 when it is zero
 * or negative, and Dequeue subtracts. PointsQueueEmpty reports whether the total is at most 0.
 * Animate attaches the view through the window manager on the main looper and runs fade and scale
 * animators together. When they end, it removes the container and dequeues the same points.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace RalviDor.Droid2015
{
    public static class PointsAnimation
    {
        public const int FadeDuration = 600;
        public const int DelayDuration = 300;
        public const float MinScale = 0.2f;
        public const float MaxScale = 1.4f;

        public static int PointsQueue = 0;

        public static void Show(Context context, int points)
        {
            // Resetting first keeps an overdrawn total from absorbing new points: with PointsQueue
            // at -5, Show(context, 10) leaves it at 10, not 5.
            if (PointsQueueEmpty)
            {
                PointsQueue = 0;
                PointsQueue += points;

            }
            else
            {
                PointsQueue += points;
            }
        }

        [Obsolete("Can't use this method with a new version of Android SDK because of an exception")]
        public static void Show(Context context)
        {
        }

        [Obsolete("Can't use this method with a new version of Android SDK because of an exception")]
        public static void ShowGift(Context context)
        {
        }

        [Obsolete("Can't use this method with a new version of Android SDK because of an exception")]
        private static View Animate(Context context, int points, WindowManagerLayoutParams lp, FrameLayout container, View animatedView, int factor = 1)
        {
            IWindowManager windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

            if (windowManager != null)
            {
                ValueAnimator fadeIn = ObjectAnimator.OfFloat(animatedView, "alpha", 0f, 1f);
                fadeIn.SetDuration(FadeDuration * factor);
                ValueAnimator fadeOut = ObjectAnimator.OfFloat(animatedView, "alpha", 1f, 0f);
                fadeOut.SetDuration(FadeDuration * factor);

                ValueAnimator scaleDown = ObjectAnimator.OfPropertyValuesHolder(animatedView, PropertyValuesHolder.OfFloat("scaleX", MinScale, MaxScale), PropertyValuesHolder.OfFloat("scaleY", MinScale, MaxScale));
                scaleDown.SetDuration(300 * 5);

                AnimatorSet animator = new AnimatorSet();
                animator.Play(scaleDown);
                // fadeOut waits for both the 300 ms delay and the end of fadeIn. With factor 1 it
                // runs from 600 to 1200 ms, while the 1500 ms scale from 0.2 to 1.4 runs from the
                // start.
                animator.Play(fadeOut).After(DelayDuration).After(fadeIn);

                animator.AnimationEnd += (object sender, EventArgs e) =>
                {
                    try
                    {
                        animatedView.Visibility = Android.Views.ViewStates.Gone;
                        windowManager.RemoveView(container);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Exception: " + ex.Message);
                    }
                    finally
                    {
                        // Placed in finally so the points leave the queue even when hiding or
                        // removing the view throws.
                        PointsAnimation.Dequeue(context, points);
                        animatedView = null;
                    }
                };

                Handler handler = new Handler(Looper.MainLooper);
                // Adding the window view and starting the animator are posted to the main looper,
                // so Animate may be called from any thread.
                handler.Post(() =>
                {
                    container.AddView(animatedView);
                    windowManager.AddView(container, lp);
                    animator.Start();
                });

            }

            return animatedView;
        }

        public static void Dequeue(Context context, int points)
        {
            PointsQueue -= points;
        }

        public static bool PointsQueueEmpty
        {
            get
            {
                return PointsQueue <= 0;
            }
        }


    }

}
