/*
 * Stand-in for iOS: MonoTouch.UIKit, called members only. The views keep their state and print it
 * for the `show` command; alerts, notifications, opened URLs, segues and dismissals print one line.
 * As iOS forbids, setting a label's text, a web view's page or a title, or showing an alert or a
 * notification, off the main thread throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
    public enum UIButtonType { Custom }

    public enum UIControlState { Normal }

    public class UIView : NSObject
    {
        internal readonly List<UIView> Subviews = new List<UIView> ();

        public RectangleF Frame { get; set; }
        public CGAffineTransform Transform { get; set; } = CGAffineTransform.MakeIdentity ();
        public UIColor BackgroundColor { get; set; }
        public int Tag { get; set; }

        /// <summary>
        /// The view is appended even if it is already a subview, so it can appear twice; UIKit
        /// moves an existing subview to the front instead of adding it again.
        /// </summary>
        public void AddSubview (UIView view) => Subviews.Add (view);

        public virtual void Draw (RectangleF rect) { }

        /// <summary>Runs the animation, then its completion, at once.</summary>
        public static void Animate (double duration, NSAction animation, NSAction completion)
        {
            animation ();
            completion ();
        }

        public override string ToString () => string.Format ("{0}, scale {1}, background {2}", GetType ().Name, Transform.xx, BackgroundColor);
    }

    public class UIWindow : UIView
    {
        public UIViewController RootViewController { get; set; }
    }

    public class UILabel : UIView
    {
        string text;
        public string Text { get => text; set { UIApplication.EnsureUIThread (); text = value; } }
        public override string ToString () => Text;
    }

    /// <summary>
    /// A text field here is a label, so it shares the label's main-thread check and ToString; in
    /// UIKit, UITextField derives from UIControl.
    /// </summary>
    public class UITextField : UILabel { }

    public class UISwitch : UIView
    {
        public bool On { get; set; }
        public override string ToString () => (On ? "on" : "off") + ", tag " + Tag;
    }

    public class UISlider : UIView
    {
        /// <summary>
        /// Value is not kept within MinValue and MaxValue, and both start at 0; UIKit pins the
        /// value to the range and starts with a range of 0 to 1.
        /// </summary>
        public float Value { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public override string ToString () => string.Format ("{0} ({1} to {2})", Value, MinValue, MaxValue);
    }

    public class UISegmentedControl : UIView
    {
        public int SelectedSegment { get; set; }
        public string Segments { get; set; }
        public override string ToString () => string.Format ("{0} of {1}", SelectedSegment, Segments);
    }

    public class UIWebView : UIView
    {
        string html;
        NSUrl baseUrl;

        public void LoadHtmlString (string html, NSUrl baseUrl)
        {
            UIApplication.EnsureUIThread ();
            this.html = html;
            this.baseUrl = baseUrl;
        }

        public override string ToString () => "base URL " + baseUrl + Environment.NewLine + html;
    }

    public class UIButton : UIView
    {
        internal UIImage Image;

        public event EventHandler TouchUpInside;

        public static UIButton FromType (UIButtonType type) => new UIButton ();

        public void SetBackgroundImage (UIImage image, UIControlState state) => Image = image;

        internal void Tap () => TouchUpInside?.Invoke (this, EventArgs.Empty);

        public override string ToString () => "button " + Image?.Name;
    }

    public class UIBarButtonItem : NSObject
    {
        public string Title { get; set; }
        public override string ToString () => Title;
    }

    public class UIImage : NSObject
    {
        internal readonly string Name;

        UIImage (string name) { Name = name; }

        static UIImage Load (string name, params string[] files)
        {
            return files.Any (f => File.Exists (Path.Combine (NSBundle.MainBundle.BundlePath, f))) ? new UIImage (name) : null;
        }

        public static UIImage FromFile (string path) => Load (path, path);

        public static UIImage FromBundle (string name) => Load (name, name, name + ".png");

        public void Draw (RectangleF rect) => Console.WriteLine ("[draw] {0} in {1}", Name, rect);
    }

    public class UIColor : NSObject
    {
        readonly string name;

        UIColor (string name) { this.name = name; }

        public static UIColor White { get; } = new UIColor ("white");

        public override string ToString () => name;
    }

    public class UIAlertView : NSObject
    {
        readonly List<string> buttons = new List<string> ();

        public string Title { get; set; }
        public string Message { get; set; }

        public void AddButton (string title) => buttons.Add (title);

        public void Show ()
        {
            UIApplication.EnsureUIThread ();
            Console.WriteLine ("[alert] {0}: {1} [{2}]", Title, Message, string.Join (", ", buttons));
        }
    }

    public class UIPasteboard : NSObject
    {
        public static UIPasteboard General { get; } = new UIPasteboard ();

        public string String { get; set; }
    }

    public class UILocalNotification : NSObject
    {
        public const string DefaultSoundName = "default";

        public string AlertAction { get; set; }
        public string AlertBody { get; set; }
        public string SoundName { get; set; }
        public int ApplicationIconBadgeNumber { get; set; }
    }

    public class UIStoryboardSegue : NSObject
    {
        internal UIStoryboardSegue (string identifier, UIViewController source, UIViewController destination)
        {
            Identifier = identifier;
            SourceViewController = source;
            DestinationViewController = destination;
        }

        public string Identifier { get; }
        public UIViewController SourceViewController { get; }
        public UIViewController DestinationViewController { get; }
    }

    public class UIViewController : NSObject
    {
        internal readonly Dictionary<string, string> Actions = new Dictionary<string, string> ();
        internal UIViewController PresentedViewController;
        string title;

        public string Title { get => title; set { UIApplication.EnsureUIThread (); title = value; } }
        public UIView View => (UIView) GetNativeField ("view");

        public virtual void ViewDidLoad () { }
        public virtual void ViewWillAppear (bool animated) { }
        public virtual void ViewDidUnload () { }
        public virtual void DidReceiveMemoryWarning () { }
        public virtual void PrepareForSegue (UIStoryboardSegue segue, NSObject sender) { }

        public void Add (UIView view) => View.AddSubview (view);

        /// <summary>Makes the segue's destination from the storyboard, lets this controller prepare it, then presents it.</summary>
        public void PerformSegue (string identifier, NSObject sender)
        {
            var destination = UIStoryboard.Instantiate (UIStoryboard.Destination (this, identifier));
            PrepareForSegue (new UIStoryboardSegue (identifier, this, destination), sender);
            Console.WriteLine ("[segue] {0} to {1}", identifier, destination.GetType ().Name);
            PresentedViewController = destination;
            destination.ViewDidLoad ();
            destination.ViewWillAppear (true);
            destination.View.Draw (destination.View.Frame);
        }

        /// <summary>
        /// Called on the presented controller itself, this clears only that controller's own field,
        /// which is null, so the presenter's screen stays up; UIKit would have the presenter
        /// dismiss it. The completion runs at once.
        /// </summary>
        public void DismissViewController (bool animated, NSAction completion)
        {
            Console.WriteLine ("[dismiss] {0}", PresentedViewController?.GetType ().Name);
            PresentedViewController = null;
            completion?.Invoke ();
        }

        /// <summary>Calls the [Export] method of the selector that the storyboard gives the view, with the sender for each ':'.</summary>
        internal void SendAction (string name)
        {
            var selector = Actions [name];
            var method = GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First (m => m.GetCustomAttribute<ExportAttribute> ()?.Selector == selector);
            method.Invoke (this, selector.Contains (':') ? new object[] { GetNativeField (name) } : null);
        }
    }

    public class UIApplicationDelegate : NSObject
    {
        public virtual UIWindow Window { get; set; }
        public virtual void OnActivated (UIApplication application) { }
        public virtual void ReceivedLocalNotification (UIApplication application, UILocalNotification notification) { }
    }
}
