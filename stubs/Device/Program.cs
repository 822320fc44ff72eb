// The device: boots the app as Android does (the [Application] class, then the MainLauncher activity) and
// reads a person's commands from standard input, one a line.
using System;
using System.IO;
using System.Reflection;
using AndroidHost;

namespace RalviDor.Device
{
    /// <summary>
    /// Turns the command-line options into device settings and environment variables, boots and
    /// launches the app, and waits for it. It then runs one command per line of standard input
    /// until quit or the end of input. A DeviceException is printed as an error, and any other
    /// exception from a command is swallowed. An unknown option prints the usage and exits with 2,
    /// or with 0 for --help.
    /// </summary>
    public static class Program
    {
        const string Usage = @"commands: show | tap ID | type ID TEXT (a rating/seek bar: its value) | item LIST-ID POSITION | scroll LIST-ID | menu ID (home: the up button)
          | dialog positive|negative | back | wait [SECONDS] | quit      (ID#N: the N-th view of that id, from 0)
options:  --data DIR (app data; default $RALVIDOR_DEVICE_DATA or a temp folder)  --app PATH.dll
          --api URL (sets RALVIDOR_API_URL)  --facebook-user TOKEN (the account Facebook signs in; none: the sign-in is cancelled)
          --country ISO  --android-id ID  --locale LANG_COUNTRY  --logcat";

        public static int Main(string[] args)
        {
            string data = null, app = null;
            for (int i = 0; i < args.Length; i++)
            {
                string next() { return i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value"); }
                switch (args[i])
                {
                    case "--data": data = next(); break;
                    case "--app": app = next(); break;
                    case "--api": Environment.SetEnvironmentVariable("RALVIDOR_API_URL", next()); break;
                    case "--facebook-user": Xamarin.Facebook.FacebookDevice.SignedInUserToken = next(); break;
                    case "--country": Android.Telephony.TelephonyManager.DeviceSimCountryIso = Android.Telephony.TelephonyManager.DeviceNetworkCountryIso = next(); break;
                    case "--android-id": Android.Provider.Settings.Secure.DeviceAndroidId = next(); break;
                    case "--locale": var l = next().Split('_', '-'); Java.Util.Locale.Default = new Java.Util.Locale(l[0], l.Length > 1 ? l[1] : ""); break;
                    case "--logcat": AndroidHost.Device.PrintLogcat = true; break;
                    default: Console.WriteLine(Usage); return args[i] == "--help" ? 0 : 2;
                }
            }
            AndroidHost.Device.Printed += Console.WriteLine;
            AndroidHost.Device.Boot(data, app == null ? null : Assembly.LoadFrom(app));
            AndroidHost.Device.Launch();
            AndroidHost.Device.Wait();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                try
                {
                    if (!Run(parts)) break;
                }
                catch (DeviceException e) { Console.WriteLine("error: " + e.Message); }
                catch (Exception) { }
            }
            return 0;
        }

        static bool Run(string[] p)
        {
            string arg(int i) { return p.Length > i ? p[i] : throw new DeviceException(p[0] + ": missing argument (try help)"); }
            switch (p[0])
            {
                case "show": Console.WriteLine(AndroidHost.Device.Show()); break;
                case "tap": AndroidHost.Device.Tap(arg(1)); break;
                case "type": AndroidHost.Device.Type(arg(1), p.Length > 2 ? p[2] : ""); break;
                case "item": AndroidHost.Device.Item(arg(1), int.Parse(arg(2))); break;
                case "scroll": AndroidHost.Device.Scroll(arg(1)); break;
                case "menu": AndroidHost.Device.Menu(arg(1)); break;
                case "dialog": AndroidHost.Device.Press(arg(1) == "positive" ? true : arg(1) == "negative" ? false : throw new DeviceException("dialog positive|negative")); break;
                case "back": AndroidHost.Device.Back(); break;
                case "wait": if (!AndroidHost.Device.Wait(p.Length > 1 ? (int)(double.Parse(p[1]) * 1000) : 30000)) Console.WriteLine("still busy"); break;
                case "quit": return false;
                default: Console.WriteLine(Usage); break;
            }
            return true;
        }
    }
}
