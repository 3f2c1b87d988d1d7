/*
 * Drives the main screen. On first load it seeds default settings, then either opens settings when
 * no API key is stored or starts a background refresh, and it adds a gear button, a pool-site
 * button and an ad banner in code. A refresh runs UpdateDetails off the main thread, which
 * downloads the account JSON, parses it into AppDelegate.lastData and sets the labels. It then
 * renders one of two HTML pages into the web view, chosen by the segmented control, and has
 * AppDelegate reschedule the timer. Both page builders read only the shared lastData, so they show
 * whatever the last fetch left there.
 */
using System;
using System.Drawing;
using System.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using MonoTouch.Foundation;
using MonoTouch.UIKit;
using MonoTouch.CoreGraphics;
using TouchMob;



namespace BitWatch
{
    /// <summary>
    /// Registered under this name so the nib can create it; its outlets are bound through the
    /// Connect properties further down.
    /// </summary>
    [Register ("MainViewController")]
    public class MainViewController : UIViewController
    {

        public override void ViewDidLoad ()
        {
            // Perform any additional setup after loading the view.

            if (NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("APIKey"))==null) {
                // A missing APIKey marks a first launch, so every default is written together: an
                // empty key, a 4-hour interval, both notification switches on, and six float keys
                // at 0.
                NSUserDefaults.StandardUserDefaults.SetString("",new NSString("APIKey"));
                NSUserDefaults.StandardUserDefaults.SetInt(4, new NSString("CheckInterval"));
                NSUserDefaults.StandardUserDefaults.SetBool(true,new NSString("PayoutNotification"));
                NSUserDefaults.StandardUserDefaults.SetBool(true,new NSString("DowntimeNotification"));
                NSUserDefaults.StandardUserDefaults.SetFloat (0, "x1");
                NSUserDefaults.StandardUserDefaults.SetFloat (0, "x3");
                NSUserDefaults.StandardUserDefaults.SetFloat (0, "x2");
                NSUserDefaults.StandardUserDefaults.SetFloat(0, "y1");
                NSUserDefaults.StandardUserDefaults.SetFloat(0, "y3");
                NSUserDefaults.StandardUserDefaults.SetFloat(0, "y2");
            }

            // The root controller's Title is where the refresh code reads the key.
            this.Title = NSUserDefaults.StandardUserDefaults.StringForKey("APIKey");
            // Only show the settings screen if the API key is empty... 

            if (NSUserDefaults.StandardUserDefaults.StringForKey("APIKey") == "") {
 
                // With an empty key the user goes straight to settings, and neither a fetch nor a
                // background fetch interval is set up.
                this.PerformSegue("showInfo",this.view);

            } else {
                // Returns at once; the download runs on the background thread that UpdateDisplay
                // starts.
                this.UpdateDisplay();
                // Asks iOS to run background fetch as often as the system allows.
                UIApplication.SharedApplication.SetMinimumBackgroundFetchInterval(UIApplication.BackgroundFetchIntervalMinimum);
            }
            UIButton gearbutton = UIButton.FromType(UIButtonType.Custom);
            // Sized in points for a 320-point-wide layout, the same width the ad banner uses.
            gearbutton.Frame = new RectangleF(258, 0, 40, 40);

            gearbutton.SetBackgroundImage(UIImage.FromBundle("res/gear"), UIControlState.Normal);
            view.AddSubview(gearbutton);
            // Opens the same settings segue as the showInfo action.
            gearbutton.TouchUpInside +=
                delegate {
                    this.PerformSegue("showInfo",this.view);
                };
            UIButton deepbitbutton = UIButton.FromType(UIButtonType.Custom);
            deepbitbutton.Frame = new RectangleF(74, 355, 280, 55);

            deepbitbutton.SetBackgroundImage(UIImage.FromBundle("res/visit_db.png"), UIControlState.Normal);
            view.AddSubview(deepbitbutton);
            // Goes through visitDeepbit so the view zooms before the browser opens.
            deepbitbutton.TouchUpInside+= (sender, e) => this.visitDeepbit(deepbitbutton);

                var adView = new GADBannerView () {
                        AdUnitID = "ca-app-pub-0000000000000000/0000000000",
                        RootViewController = this
                };

                // 320 by 50 points at y 428, along the bottom of the main view.
                adView.Frame = new RectangleF (0, 428, 320, 50);
                Add (adView);

                // A request with no targeting set; loading it asks for an ad for the unit ID
                // above.
                var request = new GADRequest ();
                adView.LoadRequest (request);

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
       
        /// <summary>
        /// Used by refresh; the key comes from the root controller's Title, which pasteKey and the
        /// other overload set.
        /// </summary>
        public void UpdateDetails() {
            UpdateDetails(UIApplication.SharedApplication.KeyWindow.RootViewController.Title);
        }
        /// <summary>
        /// Blocks while the JSON downloads, then fills lastData field by field and updates the
        /// three labels; a key equal to "" only shows an alert.
        /// </summary>
        public void UpdateDetails(string APIKey)
        {
            if (APIKey!="") {
                try {

                    // Writing the key back to the root Title keeps it as the key that timer ticks
                    // and the parameterless overload read.
                    InvokeOnMainThread(delegate { UIApplication.SharedApplication.KeyWindow.RootViewController.Title=APIKey; });
                    // The key becomes the last path segment of the pool's API URL; a network or
                    // parse error jumps to the catch, so fields assigned before the failure are
                    // new while later ones keep earlier values.
                    JsonValue res = JsonValue.Parse(new WebClient().DownloadString(String.Format(NSUserDefaults.StandardUserDefaults.StringForKey("APIURL") ?? "https://deepbit.net/api/{0}",APIKey)));

                    // ToString on a JsonValue gives JSON text, so a string value keeps its quotes;
                    // replacing them with spaces and trimming lets double.Parse read both forms,
                    // e.g. "0.5" with quotes becomes 0.5.
                    AppDelegate.lastData.confirmed_reward = double.Parse(res["confirmed_reward"].ToString().Replace('"', ' ').Trim(), System.Globalization.CultureInfo.InvariantCulture);
                    AppDelegate.lastData.hashrate = double.Parse(res["hashrate"].ToString().Replace('"', ' ').Trim(), System.Globalization.CultureInfo.InvariantCulture);
                    AppDelegate.lastData.payout_history = double.Parse(res["payout_history"].ToString().Replace('"', ' ').Trim(), System.Globalization.CultureInfo.InvariantCulture);
                    // A fresh list on each fetch, so workers from an earlier fetch are dropped.
                    List<Worker> workers = new List<Worker>();

                    foreach (JsonValue worker in res["workers"])
                    {
                        Worker w = new Worker();
                        w.name = worker["name"];
                        w.alive = bool.Parse(worker["alive"]);
                        // ToString gives bare digits for a JSON number; any value long.Parse
                        // cannot read throws, and the catch below then shows the error alert.
                        w.shares = long.Parse(worker["shares"].ToString());
                        w.stales = long.Parse(worker["stales"].ToString());
                        workers.Add(w);
                    }
                    AppDelegate.lastData.Workers = workers;

                    // Posted after each fully parsed response, with badge 0.
                    AppDelegate.SendNotification("BitWatch has updated successfully.",null,0);
                }
                catch (Exception exc)
                {


                    // Any download or parsing failure lands here; the labels below still update
                    // from whatever lastData now holds.
                    MessageBox("An error occured fetching data.", "Error");
                }
                // A separate try, so a label failure, such as Workers still null when no fetch has
                // ever succeeded, is only logged. Labels are UIKit views, so they are set on the main
                // thread.
                InvokeOnMainThread(delegate {
                try {

                    // N0 gives group separators and no decimals, e.g. 1234.6 shows as 1,235 under
                    // an en-US culture.
                    this.lblTotalRate.Text = AppDelegate.lastData.hashrate.ToString("N0");
                    this.lblMinersRunning.Text = AppDelegate.lastData.Workers.Count(w => w.alive).ToString();
                    this.lblMinersIdle.Text = AppDelegate.lastData.Workers.Count(w => !w.alive).ToString();
					
                } catch (Exception exc) {
                    Console.WriteLine(exc);
                }
                });
            } else {
                MessageBox("You must specify an API key in the settings area.", "API Key Needed");
            }
        }

        /// <summary>
        /// IsBackground keeps the thread from holding the process open; refresh does the work.
        /// </summary>
        public void UpdateDisplay ()
        {
            Thread t = new Thread(new ThreadStart(refresh));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Alert with a single Dismiss button and no delegate, so it only informs.
        /// </summary>
        public void MessageBox(string Message, string Title)
        {
            // Refreshes call this off the main thread, where UIKit may not be used.
            InvokeOnMainThread(delegate {
            UIAlertView alert = new UIAlertView();
            alert.AddButton("Dismiss");
            alert.Title = Title;
            alert.Message = Message;
            alert.Show();
            });
        }

        [Export ("showInfo:")]
        void showInfo (UIButton sender)
        {
            this.PerformSegue("showInfo",sender);
        }

        /// <summary>
        /// The settings screen's Done takes the stored key as Title and closes that screen.
        /// </summary>
        public override void PrepareForSegue (UIStoryboardSegue segue, NSObject sender)
        {
            if (segue.Identifier == "showInfo") {
                ((FlipsideViewController)segue.DestinationViewController).Done += delegate {
                    this.Title = NSUserDefaults.StandardUserDefaults.StringForKey("APIKey");
                    this.DismissViewController(true, null);
                };
            }
        }

        /// <summary>
        /// Segment 0 shows the summary page and any other segment the worker page; refresh also
        /// calls this to redraw after a fetch.
        /// </summary>
        [Export ("changeStatsBox:")]
        void changeStatsBox (UISegmentedControl sender)
        {
            Console.WriteLine(String.Format("Selected Segment:{0}", segStatsChooser.SelectedSegment));
            if (segStatsChooser.SelectedSegment==0) {
                this.UpdateHTMLCode();
            } else {
                this.UpdateHTMLDisplay();
            }
        }

        [Export ("visitDeepbit:")]
        void visitDeepbit (UIButton sender)
        {
            // Scales the whole view to 125% over one second; the completion then runs openDeepbit,
            // which opens the site in the browser.
            UIView.Animate (1, () => {
                view.Transform = CGAffineTransform.MakeScale (1.25f, 1.25f);
            }, () => openDeepbit (sender, EventArgs.Empty));
        }
        [Export ("refreshNow:")]
        void refreshNow (UIButton sender)
        {
            this.UpdateDisplay();
        }
        /// <summary>
        /// Runs on the UpdateDisplay thread and swallows any exception the fetch lets through. It
        /// redraws on the main thread, then reschedules the timer; SetUpNotification calls
        /// UpdateDetails itself, so a refresh downloads the data a second time there.
        /// </summary>
        private void refresh() {
            try {
                UpdateDetails();
            } catch (Exception e) {
            }

            // The web view and segmented control are UIKit objects, so the redraw is sent to the
            // main thread.
            InvokeOnMainThread(delegate {
                this.changeStatsBox(segStatsChooser);
            });
            AppDelegate.SetUpNotification();
        }
        /// <summary>
        /// Builds the worker page from one card per worker and places the account totals at fixed
        /// pixel positions over bundled background images.
        /// </summary>
        private void UpdateHTMLDisplay() {

            string result = "";
            // Falls back to an empty list when Workers was never filled, so the page still
            // renders, with no cards.
            List<Worker> workers = AppDelegate.lastData.Workers ?? new List<Worker>();
            // Walks from the last index down, so the last worker in the API response appears
            // first.
            for (int i=workers.Count-1;i>=0;i--) {
                Worker v = workers[i];
                // The alive or dead class picks the title styling, and the server-supplied name is
                // HTML-encoded before insertion.
                result += String.Format(@"
                                        <div class=""worker""><h3 class=""worker-title {0}""><i class=""icon-bookmark""></i>{1}</h3><div class=""worker-content"">
                                        <div><div class=""title"">Shares</div><div class=""value"">{2}</div></div>
                                        <div><div class=""title"">Stales</div><div class=""value"">{3}</div></div>
                                        </div></div>",v.alive?"alive":"dead",HtmlEncode(v.name),v.shares,v.stales);
            }

            // Doubled braces in the CSS come out of String.Format as single braces; {0} to {3} are
            // hash rate, confirmed reward, payout history and the cards. The bundle path as base
            // URL makes the res/ paths resolve to bundled files.
            wvwStats.LoadHtmlString(string.Format(@"
                                                  <!DOCTYPE html>
                                                  <html>
                                                  <body style=""margin:0;padding:0"">
                                                  <meta name=""viewport"" content=""width=device-width, user-scalable=no, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0""/>
                                                  <link rel=""stylesheet"" href=""res/css/bootstrap.css"" type=""text/css"" media=""screen"">
                                                  <script src=""res/js/jquery-1.9.0.js""></script>
                                                  <style>
                                                  body {{
                                                    background: #fff;
                                                    background-image: url(res/img/back.jpg);
                                                    margin:0;
                                                  }}
                                                  #controls {{
                                                    width:100%;
                                                    height:100%;
                                                    background:#fff;
                                                  }}
                                                  .button {{
                                                    position: absolute;
                                                    top: 310px;
                                                    left: 36px;
                                                    width: 248px;
                                                    height: 72px;
                                                    color: #FFF!important;
                                                    font-family: Helvetica Neue,Helvetica,sans-serif;
                                                    font-size: 28px;
                                                    font-weight: 700;
                                                    text-shadow: rgba(0,0,0,.35) 1px 1px 2px;
                                                    background: url(res/img/access.png);
                                                    border: none;
                                                  }}
                                                  .stat_span {{color:#FFF!important;font-size:24px;font-weight:700;text-shadow:rgba(0,0,0,.5) 1px 1px 2px;background:0;position:absolute}}
                                                  </style>
                                                  <div id=""controls"">
                                                  <img src=""res/img/belt_full.png"" style=""position:absolute;top:0;left:0;width:320px;height:119px;""/>
                                                  <button class=""button"">Generate</button>
                                                  <span class=""stat_span"" style=""top:171px;left:31px;"">{0}</span>
                                                  <span class=""stat_span"" style=""top:214px;left:31px;"">{1}</span>
                                                  <span class=""stat_span"" style=""top:258px;left:31px;"">{2}</span>
                                                  <img class=""img_stat"" src=""res/img/clock.png"" style=""position:absolute;top:180px;left:232px;width:34px;height:30px;""/>
                                                  <img src=""res/img/payments.png"" style=""position:absolute;top:95px;left:58px;""/>
                                                  <div class=""container-fluid"" style=""position:absolute;top:119px;left:0;width:320px;overflow-y:scroll;height:296px;background:#EEE;padding:0;"">
                                                  {3}
                                                  </div>
                                                  <img src=""res/img/footer.png"" style=""position:absolute;top:413px;left:10px;""/>
                                                  </div>
                                                  </body>
                                                  </html>
                                                  ",AppDelegate.lastData.hashrate,AppDelegate.lastData.confirmed_reward,AppDelegate.lastData.payout_history,result), new NSUrl(NSBundle.MainBundle.BundlePath, true));
        }
        /// <summary>
        /// Escapes the five HTML-significant characters, ampersand first so the entities added
        /// after it are not escaped again; null gives an empty string. E.g. a&lt;b becomes
        /// a&amp;lt;b.
        /// </summary>
        private static string HtmlEncode(string text) {
            if (text == null) {
                return "";
            }
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }
        /// <summary>
        /// Summary page: fills hash rate, running and idle worker counts, confirmed reward and
        /// payout history into a fixed template styled by the bundled styles.css.
        /// </summary>
        private void UpdateHTMLCode() {
            List<Worker> workers = AppDelegate.lastData.Workers ?? new List<Worker>();
            // alive and not alive split the list, so the two counts add up to the worker count.
            int miners_running = workers.Count(w => w.alive),miners_idle=workers.Count(w => !w.alive);
            wvwStats.LoadHtmlString(string.Format(@"
                                                  <!DOCTYPE html>
                                                  <html>
                                                  <body style=""margin:0;"">
                                                  <meta name=""viewport"" content=""width=device-width, user-scalable=no, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0""/>
                                                  <link rel=""stylesheet"" href=""res/css/styles.css"" type=""text/css"" media=""screen"">
                                                  <style>
                                                  .hash-rate {{
                                                    padding:0;
                                                  }}
                                                  </style>
                                                  <div class=""hash-rate"">
                                                  <div class=""speed-box yellow-box"">
                                                  <div class=""title"">Hash Rate</div>
                                                  <div class=""speed"">{0}<span class=""mhs"">MH/s</span></div>
                                                  </div>
                                                  <div class=""miners-box"">
                                                  <div class=""title"">Miners</div>
                                                  <div class=""running"">{1} <span>Running</span></div>
                                                  <div class=""idle"">{2} <span>Idle</span></div>
                                                  </div>
                                                  <div class=""row-fluid"">
                                                  <div class=""span6"">
                                                  <div class=""box"">
                                                  <div class=""title"">Confirmed Reward</div>
                                                  <div class=""btc"">{3} <span>฿ BTC</span></div>
                                                  </div>
                                                  </div>
                                                  <div class=""span6"">
                                                  <div class=""box"">
                                                  <div class=""title"">Payout History</div>
                                                  <div class=""btc"">{4} <span>฿ BTC</span></div>
                                                  </div>
                                                  </div></div>
                                                  </div>
                                                  </body>
                                                  </html>
                                              ",AppDelegate.lastData.hashrate,miners_running,miners_idle,AppDelegate.lastData.confirmed_reward,AppDelegate.lastData.payout_history), new NSUrl(NSBundle.MainBundle.BundlePath, true));
        }

        /// <summary>
        /// Each outlet property is bound by name to the nib, and its getter reads the native field
        /// on every access.
        /// </summary>
        [Connect ("view")]
        private MainView view {
            get { return (MainView)GetNativeField ("view"); }
            set { SetNativeField ("view", value); }
        }
        [Connect ("lblTotalRate")]
        private UILabel lblTotalRate {
            get { return (UILabel)GetNativeField ("lblTotalRate"); }
            set { SetNativeField ("lblTotalRate", value); }
        }
        [Connect ("lblMinersRunning")]
        private UILabel lblMinersRunning {
            get { return (UILabel)GetNativeField ("lblMinersRunning"); }
            set { SetNativeField ("lblMinersRunning", value); }
        }
        [Connect ("lblMinersIdle")]
        private UILabel lblMinersIdle {
            get { return (UILabel)GetNativeField ("lblMinersIdle"); }
            set { SetNativeField ("lblMinersIdle", value); }
        }
        [Connect ("wvwStats")]
        private UIWebView wvwStats {
            get { return (UIWebView)GetNativeField ("wvwStats"); }
            set { SetNativeField ("wvwStats", value); }
        }
        [Connect ("segStatsChooser")]
        private UISegmentedControl segStatsChooser {
            get { return (UISegmentedControl)GetNativeField ("segStatsChooser"); }
            set { SetNativeField ("segStatsChooser", value); }
        }
        /// <summary>
        /// Completion of the zoom in visitDeepbit: whitens the background and opens the pool site,
        /// with a query parameter, in the external browser.
        /// </summary>
        void openDeepbit (object sender, EventArgs e)
        {
            view.BackgroundColor = UIColor.White;
            UIApplication.SharedApplication.OpenUrl(new NSUrl("http://deepbit.net?ref=REFERRAL_ID"));
            
        }

       
    }

    /// <summary>
    /// Root view type for the main screen, registered so the nib can create it; it draws only what
    /// the base class draws.
    /// </summary>
    [Register("MainView")]
    public class MainView : UIView
    {
            public override void Draw(RectangleF rect)
            {
                    base.Draw(rect);
        }
    }
}
