/*
 * Settings screen that loads its controls from user defaults each time it appears and writes
 * changes back right away. Moving the interval slider truncates to whole hours, stores the value
 * and reschedules the refresh timer. Pasting a key stores it both in defaults and in the root
 * controller's Title, where the refresh code reads it, then reschedules. The Done button saves the
 * typed key and raises Done, which is invoked directly, so a handler must be attached first.
 */
using System;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace BitWatch
{
    [Register("FlipsideViewController")]
    public class FlipsideViewController : UIViewController
    {
        public event EventHandler Done;

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
        }
        
        public override void DidReceiveMemoryWarning ()
        {
            // Releases the view if it doesn't have a superview.
            base.DidReceiveMemoryWarning ();
        }
        
        public override void ViewDidUnload ()
        {
            base.ViewDidUnload ();
        }


        [Export ("onSlide:")]
        void onSlide (UISlider sender)
        {
            // Casting to int truncates, so the slider snaps down, e.g. 3.8 becomes 3 hours.
            sldInterval.Value = (int)sldInterval.Value;
            lblCheckInterval.Text = String.Format("Check every {0} hour(s)",(int)sldInterval.Value);
            NSUserDefaults.StandardUserDefaults.SetInt((int)sldInterval.Value,new NSString("CheckInterval"));
            // Reschedules at the new interval; SetUpNotification also fetches the data once, on
            // this thread.
            AppDelegate.SetUpNotification();
        }

        [Export ("pasteKey:")]
        void pasteKey (UIButton sender)
        {
            // The pasteboard text replaces the field unchanged; Title is what UpdateDetails and
            // the timer read as the key.
            this.txtApiKey.Text = UIPasteboard.General.String;
            UIApplication.SharedApplication.KeyWindow.RootViewController.Title = this.txtApiKey.Text;
            NSUserDefaults.StandardUserDefaults.SetString(UIApplication.SharedApplication.KeyWindow.RootViewController.Title,"APIKey");
            AppDelegate.SetUpNotification();
        }
        [Export ("toggleButton:")]
        void toggleButton (UISwitch sender)
        {
            // Tag 1 marks the payout switch, and any other tag maps to downtime.
            string settingName = sender.Tag == 1 ? "PayoutNotification" : "DowntimeNotification";
            NSUserDefaults.StandardUserDefaults.SetBool(sender.On,settingName);
        }
        [Export ("done:")]
        void done (UIBarButtonItem sender)
        {
            // Saves the typed key only; the Done handler takes it as Title, and unlike pasteKey
            // nothing reschedules.
            NSUserDefaults.StandardUserDefaults.SetString(this.txtApiKey.Text,"APIKey");
            Done(this,new EventArgs());
        }

        public override void ViewWillAppear (bool animated)
        {
            // Stored by SetInt but read as a float for the slider; the label pluralises, e.g. 1
            // gives "hour" and 4 gives "hours".
            float oldHoursInterval = NSUserDefaults.StandardUserDefaults.FloatForKey("CheckInterval");
            string txtInterval = String.Format("Check every {0} hour{1}", oldHoursInterval,oldHoursInterval!=1?"s":"");
            lblCheckInterval.Text = txtInterval;
            sldInterval.Value = oldHoursInterval;
            txtApiKey.Text=NSUserDefaults.StandardUserDefaults.StringForKey("APIKey");
            tglPayoutNotifications.On=NSUserDefaults.StandardUserDefaults.BoolForKey("PayoutNotification");
            tglDowntimeNotifications.On=NSUserDefaults.StandardUserDefaults.BoolForKey("DowntimeNotification");
            base.ViewWillAppear (animated);
        }

        /// <summary>
        /// Each outlet property is bound by name to the nib, and its getter reads the native field
        /// on every access.
        /// </summary>
        [Connect ("view")]
        private FlipsideView view {
            get { return (FlipsideView)GetNativeField ("view"); }
            set { SetNativeField ("view", value); }
        }
        [Connect ("txtApiKey")]
        private UITextField txtApiKey {
            get { return (UITextField)GetNativeField ("txtApiKey"); }
            set { SetNativeField ("txtApiKey", value); }
        }
        [Connect ("lblCheckInterval")]
        private UILabel lblCheckInterval {
            get { return (UILabel)GetNativeField ("lblCheckInterval"); }
            set { SetNativeField ("lblCheckInterval", value); }
        }
        [Connect ("tglPayoutNotifications")]
        private UISwitch tglPayoutNotifications {
            get { return (UISwitch)GetNativeField ("tglPayoutNotifications"); }
            set { SetNativeField ("tglPayoutNotifications", value); }
        }
        [Connect ("tglDowntimeNotifications")]
        private UISwitch tglDowntimeNotifications {
            get { return (UISwitch)GetNativeField ("tglDowntimeNotifications"); }
            set { SetNativeField ("tglDowntimeNotifications", value); }
        }
        [Connect ("sldInterval")]
        private UISlider sldInterval {
            get { return (UISlider)GetNativeField ("sldInterval"); }
            set { SetNativeField ("sldInterval", value); }
        }

    }
}
