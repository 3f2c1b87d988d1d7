/*
 * Stand-in for iOS: UIApplication and the storyboard loader. Main starts the app as iOS does (the
 * delegate registered under its name, the storyboard that Info.plist names, key window and root
 * controller, outlets set by name, ViewDidLoad, OnActivated), then runs the main loop: the
 * InvokeOnMainThread queue, the timers, and one typed command a line from standard input until its
 * end or `quit`: show, tap, segment, slide, switch, type, pasteboard, activate, fire, sleep.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
    public class UIApplication : NSObject
    {
        public const double BackgroundFetchIntervalMinimum = 0;

        static UIApplicationDelegate appDelegate;
        static DateTime sleepUntil;
        double fetchInterval = double.MaxValue;

        public static UIApplication SharedApplication { get; } = new UIApplication ();

        public UIWindow KeyWindow { get; private set; }
        public int ApplicationIconBadgeNumber { get; set; }

        public void CancelAllLocalNotifications () => Console.WriteLine ("[notifications cancelled]");

        /// <summary>
        /// This sets the badge and prints the alert, but it never calls the delegate's
        /// ReceivedLocalNotification, which iOS calls for a notification delivered while the app is
        /// in the foreground.
        /// </summary>
        public void PresentLocalNotificationNow (UILocalNotification notification)
        {
            EnsureUIThread ();
            ApplicationIconBadgeNumber = notification.ApplicationIconBadgeNumber;
            Console.WriteLine ("[notification] {0}", notification.AlertBody);
        }

        /// <summary>
        /// The interval is kept only for the show command; this stub never starts a background
        /// fetch.
        /// </summary>
        public void SetMinimumBackgroundFetchInterval (double interval) => fetchInterval = interval;

        /// <summary>
        /// Nothing is opened and the answer is always true; iOS answers false when no app can open
        /// the URL.
        /// </summary>
        public bool OpenUrl (NSUrl url)
        {
            Console.WriteLine ("[open] {0}", url);
            return true;
        }

        internal static void EnsureUIThread ()
        {
            if (!OnMainThread)
                throw new InvalidOperationException ("UIKit called off the main thread");
        }

        public static void Main (string[] args, string principalClassName, string delegateClassName)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
                NSUserDefaults.Arguments [args [i].TrimStart ('-')] = args [i + 1];
            MainThread = Thread.CurrentThread;
            var plist = XDocument.Load (Path.Combine (NSBundle.MainBundle.BundlePath, "Info.plist"));
            var key = plist.Descendants ("key").First (k => k.Value == "UIMainStoryboardFile");
            UIStoryboard.Document = XDocument.Load (Path.Combine (NSBundle.MainBundle.BundlePath, ((XElement) key.NextNode).Value + ".storyboard"));

            appDelegate = (UIApplicationDelegate) UIStoryboard.Create (delegateClassName);
            var window = new UIWindow ();
            appDelegate.Window = window;
            appDelegate.SetNativeField ("window", window);
            SharedApplication.KeyWindow = window;
            window.RootViewController = UIStoryboard.Instantiate ((string) UIStoryboard.Document.Root.Attribute ("initialViewController"));
            // The first screen gets ViewDidLoad but not ViewWillAppear, and the delegate gets
            // OnActivated with no launch call before it, where iOS sends both.
            window.RootViewController.ViewDidLoad ();
            appDelegate.OnActivated (SharedApplication);

            var commands = new BlockingCollection<string> ();
            new Thread (() => {
                string line;
                while ((line = Console.ReadLine ()) != null)
                    commands.Add (line);
                commands.Add ("quit");
            }) { IsBackground = true }.Start ();
            for (;;) {
                NSTimer.Fire (false);
                if (MainQueue.TryTake (out var action))
                    action ();
                else if (DateTime.Now >= sleepUntil && commands.TryTake (out var line)) {
                    if (line.Trim () == "quit")
                        return;
                    Run (line.Trim ());
                } else
                    Thread.Sleep (10);
            }
        }

        static void Run (string line)
        {
            var words = line.Split (new[] { ' ' }, 3);
            var screen = SharedApplication.KeyWindow.RootViewController;
            while (screen.PresentedViewController != null)
                screen = screen.PresentedViewController;
            var name = words.Length > 1 ? words [1] : "";
            var target = screen.GetNativeField (name) ?? screen.View.Subviews.OfType<UIButton> ()
                .FirstOrDefault (b => b.Image != null && (b.Image.Name == name || Path.GetFileNameWithoutExtension (b.Image.Name) == name));
            var value = words.Length > 2 ? words [2] : "";
            switch (words [0]) {
            case "show":
                Console.WriteLine ("screen {0}, badge {1}, background fetch interval {2}", screen.GetType ().Name,
                    SharedApplication.ApplicationIconBadgeNumber, SharedApplication.fetchInterval == double.MaxValue ? "never" : SharedApplication.fetchInterval + " s");
                foreach (var field in screen.NativeFields)
                    Console.WriteLine ("{0}: {1}", field.Key, field.Value);
                foreach (var view in screen.View.Subviews)
                    Console.WriteLine (view);
                return;
            case "pasteboard":
                UIPasteboard.General.String = line.Substring (line.IndexOf (' ') + 1);
                return;
            case "activate":
                appDelegate.OnActivated (SharedApplication);
                return;
            case "fire":
                NSTimer.Fire (true);
                return;
            case "sleep":
                sleepUntil = DateTime.Now.AddSeconds (double.Parse (name, CultureInfo.InvariantCulture));
                return;
            }
            if (target == null) {
                Console.WriteLine ("[error] no command or nothing named '{0}' on screen: {1}", name, line);
                return;
            }
            switch (words [0]) {
            case "tap":
                if (target is UIButton button && !screen.Actions.ContainsKey (name))
                    button.Tap ();
                else
                    screen.SendAction (name);
                break;
            case "segment":
                ((UISegmentedControl) target).SelectedSegment = int.Parse (value);
                screen.SendAction (name);
                break;
            case "slide":
                var slider = (UISlider) target;
                slider.Value = Math.Clamp (float.Parse (value, CultureInfo.InvariantCulture), slider.MinValue, slider.MaxValue);
                screen.SendAction (name);
                break;
            case "switch":
                ((UISwitch) target).On = value == "on";
                screen.SendAction (name);
                break;
            case "type":
                ((UITextField) target).Text = value;
                break;
            default:
                Console.WriteLine ("[error] unknown command: {0}", line);
                break;
            }
        }
    }

    /// <summary>
    /// Reads the app's storyboard: scenes of a registered controller class with its registered view,
    /// the views by id (the element name gives the UIKit class, other attributes its properties, and
    /// action the selector it sends) and the segues by id.
    /// </summary>
    static class UIStoryboard
    {
        internal static XDocument Document;

        internal static NSObject Create (string registeredName)
        {
            var type = Assembly.GetEntryAssembly ().GetTypes ().First (t => t.GetCustomAttribute<RegisterAttribute> ()?.Name == registeredName);
            return (NSObject) Activator.CreateInstance (type);
        }

        static XElement Scene (string name) => Document.Root.Elements ("scene").First (s => (string) s.Attribute ("customClass") == name);

        internal static string Destination (UIViewController source, string identifier)
        {
            var scene = Scene (source.GetType ().GetCustomAttribute<RegisterAttribute> ().Name);
            return (string) scene.Elements ("segue").First (s => (string) s.Attribute ("id") == identifier).Attribute ("destination");
        }

        internal static UIViewController Instantiate (string name)
        {
            var scene = Scene (name);
            var controller = (UIViewController) Create (name);
            var root = (UIView) Create ((string) scene.Element ("view").Attribute ("customClass"));
            // Every scene's root view gets a fixed 320 by 480 frame, whatever the storyboard or
            // the screen gives.
            root.Frame = new RectangleF (0, 0, 320, 480);
            controller.SetNativeField ("view", root);
            foreach (var element in scene.Element ("view").Elements ()) {
                var typeName = element.Name.LocalName;
                var view = (NSObject) Activator.CreateInstance (Type.GetType ("MonoTouch.UIKit.UI" + char.ToUpper (typeName [0]) + typeName.Substring (1)));
                var id = (string) element.Attribute ("id");
                foreach (var attribute in element.Attributes ()) {
                    if (attribute.Name == "id" || attribute.Name == "action")
                        continue;
                    var property = view.GetType ().GetProperty (attribute.Name.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    property.SetValue (view, Convert.ChangeType (attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                controller.SetNativeField (id, view);
                if (element.Attribute ("action") != null)
                    controller.Actions [id] = (string) element.Attribute ("action");
            }
            return controller;
        }
    }
}
