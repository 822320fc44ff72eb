using System;
using Android.Graphics;

namespace RalviDor.Droid2015
{
    public static class ColorHelper
    {
        /// <summary>
        /// Parses a colour sent by the server ("#RRGGBB" or "#AARRGGBB"); anything else gives the
        /// fallback.
        /// </summary>
        public static Color GetColor(string color, Color fallback)
        {
            try
            {
                return Color.ParseColor(color.Trim());
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
