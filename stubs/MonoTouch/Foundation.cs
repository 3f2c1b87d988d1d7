/*
 * Stand-in for iOS: MonoTouch.Foundation, called members only. NSObject keeps outlets by name and
 * runs InvokeOnMainThread, and the timers made on the main thread, on the main loop that
 * UIApplication.Main drives; NSUserDefaults keeps its values in a file under the home folder, with
 * -Key value launch arguments as its argument domain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace MonoTouch.Foundation
{
    public delegate void NSAction ();

    [AttributeUsage (AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute (string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage (AttributeTargets.Property)]
    public class ConnectAttribute : Attribute
    {
        public ConnectAttribute (string name) { }
    }

    [AttributeUsage (AttributeTargets.Method | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute (string selector) { Selector = selector; }
        public string Selector { get; }
    }

    [AttributeUsage (AttributeTargets.Interface)]
    public class BaseTypeAttribute : Attribute
    {
        public BaseTypeAttribute (Type type) { }
    }

    public class NSObject
    {
        internal static Thread MainThread;
        /// <summary>True on the main loop's thread, and before UIApplication.Main has started it.</summary>
        internal static bool OnMainThread => MainThread == null || Thread.CurrentThread == MainThread;
        internal static readonly BlockingCollection<Action> MainQueue = new BlockingCollection<Action> ();
        readonly Dictionary<string, NSObject> fields = new Dictionary<string, NSObject> ();

        internal IEnumerable<KeyValuePair<string, NSObject>> NativeFields => fields;

        protected internal NSObject GetNativeField (string name)
        {
            return fields.TryGetValue (name, out var value) ? value : null;
        }

        protected internal void SetNativeField (string name, NSObject value)
        {
            fields [name] = value;
        }

        /// <summary>Runs the action on the main loop and waits for it, as iOS does.</summary>
        public void InvokeOnMainThread (NSAction action)
        {
            if (OnMainThread) {
                action ();
                return;
            }
            using (var done = new ManualResetEventSlim ()) {
                MainQueue.Add (() => { try { action (); } finally { done.Set (); } });
                done.Wait ();
            }
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString (string value) { this.value = value; }

        public static implicit operator string (NSString str) => str?.value;

        public override string ToString () => value;
    }

    public class NSArray : NSObject { }

    public class NSError : NSObject { }

    public class NSUrl : NSObject
    {
        public NSUrl (string url) { AbsoluteString = url; }

        public NSUrl (string path, bool isDir) : this (new Uri (path.TrimEnd ('/') + (isDir ? "/" : "")).AbsoluteUri) { }

        public string AbsoluteString { get; }

        public override string ToString () => AbsoluteString;
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle ();

        public string BundlePath => AppContext.BaseDirectory.TrimEnd ('/');
    }

    public class NSTimer : NSObject
    {
        static readonly List<NSTimer> timers = new List<NSTimer> ();
        TimeSpan interval;
        NSAction action;
        DateTime due;

        /// <summary>Schedules on this thread's run loop: only the main thread's runs, so a timer made on another never fires.</summary>
        public static NSTimer CreateRepeatingScheduledTimer (TimeSpan when, NSAction action)
        {
            var timer = new NSTimer { interval = when, action = action, due = DateTime.Now + when };
            if (!OnMainThread)
                return timer;
            lock (timers)
                timers.Add (timer);
            Console.WriteLine ("[timer] every {0} s", when.TotalSeconds);
            return timer;
        }

        public void Invalidate ()
        {
            lock (timers)
                timers.Remove (this);
        }

        /// <summary>Fires the timers that are due, or all of them now; the main loop calls it.</summary>
        internal static void Fire (bool all)
        {
            NSTimer[] due;
            lock (timers)
                due = timers.Where (t => all || t.due <= DateTime.Now).ToArray ();
            foreach (var timer in due) {
                timer.due = DateTime.Now + timer.interval;
                // The next firing is counted from the moment this one runs, so delays add up; iOS
                // counts a repeating timer's next firing from its scheduled time and skips any
                // firings it missed.
                timer.action ();
            }
        }
    }

    public class NSUserDefaults : NSObject
    {
        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();

        internal static readonly Dictionary<string, string> Arguments = new Dictionary<string, string> ();
        readonly string path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile),
            "Library", "Preferences", Assembly.GetEntryAssembly ().GetName ().Name + ".json");
        readonly Dictionary<string, string> values;

        NSUserDefaults ()
        {
            values = File.Exists (path) ? JsonSerializer.Deserialize<Dictionary<string, string>> (File.ReadAllText (path)) : new Dictionary<string, string> ();
        }

        string Get (string key)
        {
            lock (values)
                return Arguments.TryGetValue (key, out var value) || values.TryGetValue (key, out value) ? value : null;
        }

        /// <summary>
        /// Each set rewrites the whole JSON file at once, while iOS keeps its defaults in a
        /// property list and saves changes later rather than on each set.
        /// </summary>
        void Set (string key, object value)
        {
            lock (values) {
                values [key] = Convert.ToString (value, CultureInfo.InvariantCulture);
                Directory.CreateDirectory (Path.GetDirectoryName (path));
                File.WriteAllText (path, JsonSerializer.Serialize (values));
            }
        }

        double Number (string key)
        {
            var value = Get (key);
            if (bool.TryParse (value, out var flag))
                return flag ? 1 : 0;
            return double.TryParse (value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }

        /// <summary>
        /// Every value comes back as an NSString, because this stub keeps each value as an
        /// invariant-culture string; iOS returns the stored object itself, so a value set with
        /// SetInt or SetBool would come back as an NSNumber.
        /// </summary>
        public NSObject ValueForKey (NSString key)
        {
            var value = Get (key);
            return value == null ? null : new NSString (value);
        }

        public string StringForKey (string key) => Get (key);
        public int IntForKey (string key) => (int) Number (key);
        public float FloatForKey (string key) => (float) Number (key);
        public bool BoolForKey (string key) => Number (key) != 0;
        public void SetString (string value, string key) => Set (key, value);
        public void SetInt (int value, string key) => Set (key, value);
        public void SetFloat (float value, string key) => Set (key, value);
        public void SetBool (bool value, string key) => Set (key, value);
    }
}
