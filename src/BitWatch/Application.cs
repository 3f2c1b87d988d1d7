/*
 * Starts the UIKit app with the delegate registered as "AppDelegate" and keeps app-wide state in
 * static fields: the repeating refresh timer and the last fetched pool data. SetUpNotification
 * reads the API key from the root view controller's Title and the check interval in hours from
 * user defaults. It refreshes once right away, then replaces any running timer with one that
 * repeats the refresh at that interval. SendNotification posts a local notification immediately,
 * and OnActivated clears pending ones and the icon badge whenever the app becomes active.
 */
using System;
using System.Linq;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using System.Json;

namespace BitWatch
{
    /// <summary>
    /// Holds only the process entry point, which hands control to UIKit with the delegate named by
    /// its registered name.
    /// </summary>
    public class Application
    {
        // This is the main entry point of the application.
        static void Main (string[] args)
        {
            // if you want to use a different Application Delegate class from "AppDelegate"
            // you can specify it here.
            UIApplication.Main ( args, null, "AppDelegate" );

        }
    }

    // The name AppDelegate is referenced in the MainWindow.xib file.
    [Register ("AppDelegate")]
    public class AppDelegate : UIApplicationDelegate
    {

        /// <summary>
        /// Shared across calls so each new schedule can invalidate the previous one; null until
        /// SetUpNotification first runs.
        /// </summary>
        public static NSTimer timer = null;
        /// <summary>
        /// Written by MainViewController.UpdateDetails and read by both HTML page builders; as a
        /// default struct its Workers list stays null until a fetch reaches the point that assigns
        /// it.
        /// </summary>
        public static DeepBitData lastData;
        public static int STANDARD_INTERVAL = 0;

        private UIWindow __mt_window;

        /// <summary>
        /// Runs each time the app becomes active, so scheduled notifications are dropped and the
        /// icon badge goes back to zero, and a return from the pool site undoes the view's zoom.
        /// </summary>
        public override void OnActivated (UIApplication application)
        {

            application.CancelAllLocalNotifications();
            application.ApplicationIconBadgeNumber = 0;
            application.KeyWindow.RootViewController.View.Transform = MonoTouch.CoreGraphics.CGAffineTransform.MakeIdentity();
        }

        /// <summary>
        /// badgeNumber becomes the icon badge; the caller in MainViewController passes 0 and a null
        /// button text.
        /// </summary>
        public static void SendNotification(string message, string buttonText, int badgeNumber) {
            UILocalNotification notification = new UILocalNotification();
            notification.AlertAction = buttonText;
            notification.AlertBody = message;
            notification.SoundName = UILocalNotification.DefaultSoundName;
            notification.ApplicationIconBadgeNumber = badgeNumber;

            UIApplication.SharedApplication.InvokeOnMainThread(delegate { UIApplication.SharedApplication.PresentLocalNotificationNow(notification); });

        }

        public static void SetUpNotification() {
            // The root controller's Title serves as the current API key; pasteKey and
            // UpdateDetails write it there.
            string lastKey = UIApplication.SharedApplication.KeyWindow.RootViewController.Title;
            // Whole hours, stored by the settings slider and seeded as 4 on first launch.
            int CheckInterval = NSUserDefaults.StandardUserDefaults.IntForKey("CheckInterval");
            ((MainViewController)UIApplication.SharedApplication.KeyWindow.RootViewController).UpdateDetails(lastKey);

            // Invalidating first keeps a single repeating timer even though this runs after every
            // refresh and every settings change. A refresh runs this off the main thread, so both
            // steps are sent to the main thread, whose run loop is the one that fires the timer.
            UIApplication.SharedApplication.InvokeOnMainThread(delegate {
            if (timer != null) {
                timer.Invalidate();
            }

            // Hours become seconds, e.g. 4 gives 14400 s; the key is re-read on each tick so a key
            // changed later is used without rescheduling.
            timer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromSeconds(CheckInterval*3600),()=>
            {
                ((MainViewController)UIApplication.SharedApplication.KeyWindow.RootViewController).UpdateDetails(UIApplication.SharedApplication.KeyWindow.RootViewController.Title);
            });
            });
        }

        public override void ReceivedLocalNotification (UIApplication application, UILocalNotification notification)
        {

        }

        public override UIWindow Window {
            get;
            set;
        }

        /// <summary>
        /// Outlet bound to the nib's "window" connection; the getter re-reads the native field on
        /// each access and caches it.
        /// </summary>
        [Connect ("window")]
        private UIWindow window {
            get {
                __mt_window = (UIWindow)GetNativeField ("window");
                return __mt_window;
            }
            set {
                __mt_window = value;
                SetNativeField ("window", value);
            }
        }
    }
}
