/*
 * One short test a job of shared/jobs.md, through BitWatch as it is started and used, then the
 * error paths that the refresh rests on.
 */
using System;
using System.IO;
using Xunit;

namespace BitWatch.Tests
{
    /// <summary>
    /// Drives the app end to end through AppRun against one PoolServer fixture that xUnit shares
    /// across every test in the class. Each test starts the app in its own temporary home
    /// directory, feeds it typed commands and waits for lines in its output, or quits it and
    /// asserts on the whole collected output. HomeWithKey runs the app once to save an API key, so
    /// a later Start in that home launches with the key already stored. Most tests reach the pool
    /// over HTTP on the fixture's port; the last one points the API URL at a local file instead.
    /// </summary>
    public class JobTests : IClassFixture<PoolServer>
    {
        /// <summary>
        /// The notification line that the tests wait for to know a refresh has finished.
        /// </summary>
        const string Updated = "[notification] BitWatch has updated successfully.";
        readonly PoolServer pool;

        public JobTests (PoolServer pool) { this.pool = pool; }

        /// <summary>
        /// Each call creates a new uniquely named directory under the system temp folder, so
        /// settings stored by one test never reach another.
        /// </summary>
        static string NewHome () => Directory.CreateTempSubdirectory ("bitwatch-").FullName;

        AppRun Start (string home = null, string apiUrl = null, string locale = null) =>
            new AppRun (home ?? NewHome (), apiUrl ?? $"http://127.0.0.1:{pool.Port}/api/{{0}}", locale);

        /// <summary>
        /// Types the key and taps done in a first run, then lets the using block dispose that run
        /// before the home is returned, so the next Start sees the saved key.
        /// </summary>
        string HomeWithKey (string key)
        {
            var home = NewHome ();
            using (var app = Start (home))
                app.Type ("type txtApiKey " + key, "tap done").Quit ();
            return home;
        }

        [Fact]
        public void FirstLaunchSeedsTheDefaultsAndOpensTheSettingsScreen ()
        {
            using var app = Start ();
            var output = app.Type ("show").Quit ();
            Assert.Contains ("[segue] showInfo to FlipsideViewController", output);
            Assert.Contains ("[draw] background.png", output);
            Assert.Contains ("screen FlipsideViewController", output);
            // The key field is empty right after "txtApiKey: ", because nothing is stored yet.
            Assert.Contains ("txtApiKey: \n", output);
            // The 4-hour default matches the "[timer] every 14400 s" lines in the other tests,
            // since 4 × 3600 = 14400.
            Assert.Contains ("lblCheckInterval: Check every 4 hours\n", output);
            Assert.Contains ("tglPayoutNotifications: on", output);
            Assert.Contains ("tglDowntimeNotifications: on", output);
            Assert.DoesNotContain ("[notification]", output);
        }

        [Fact]
        public void LaunchWithAStoredKeyRefreshesAtOnceAndTheTimerTickRefreshesAgain ()
        {
            using var app = Start (HomeWithKey ("alice"));
            // The first Updated comes from the launch refresh with the stored key. After "fire"
            // ticks the timer, the chain waits for the refreshed labels and then for Updated
            // again.
            app.WaitFor (Updated).WaitFor ("[timer] every 14400 s").Type ("show", "fire")
                .WaitFor ("screen MainViewController, badge 0, background fetch interval 0 s")
                .WaitFor ("lblTotalRate: 1,235\nlblMinersRunning: 2\nlblMinersIdle: 1\n")
                .WaitFor (Updated);
        }

        [Fact]
        public void DoneTakesTheTypedKeyAndRefreshShowsTheAccountOnTheSummaryPage ()
        {
            using var app = Start ();
            // Done has to dismiss the settings screen before "tap refresh" is typed on the main
            // screen.
            var output = app.Type ("type txtApiKey bob", "tap done").WaitFor ("[dismiss] FlipsideViewController")
                .Type ("tap refresh").WaitFor (Updated).WaitFor ("[timer] every 14400 s").Type ("show").Quit ();
            Assert.Contains ("lblTotalRate: 415\nlblMinersRunning: 1\nlblMinersIdle: 2\n", output);
            Assert.Contains ("href=\"res/css/styles.css\"", output);
            Assert.Contains ("<div class=\"speed\">415.2<span", output);
            Assert.Contains ("<div class=\"running\">1 <span>Running", output);
            Assert.Contains ("<div class=\"idle\">2 <span>Idle", output);
            Assert.Contains ("<div class=\"btc\">0.0731 <span>", output);
            Assert.Contains ("<div class=\"btc\">3.25 <span>", output);
        }

        [Fact]
        public void ACommaDecimalLocaleReadsThePoolsDotDecimalNumbers ()
        {
            using var app = Start (HomeWithKey ("alice"), locale: "de_DE.UTF-8");
            // Waits for Updated twice, then shows the screen. 1,235 from the other tests is
            // rendered here with the German separators.
            var output = app.WaitFor (Updated).WaitFor (Updated).Type ("show").Quit ();
            // In de_DE the thousands separator is '.' and the decimal mark is ',', so the label
            // reads 1.235 and the balance reads 0,52345.
            Assert.Contains ("lblTotalRate: 1.235\n", output);
            Assert.Contains ("<div class=\"btc\">0,52345 <span>", output);
        }

        [Fact]
        public void WorkersPageListsTheLastWorkerFirstWithItsStateAndEncodedName ()
        {
            using var app = Start (HomeWithKey ("alice"));
            // Segment 1 switches the chooser to the workers page, which links bootstrap.css
            // instead of the summary's styles.css.
            var output = app.WaitFor ("[timer]").Type ("segment segStatsChooser 1", "show").Quit ();
            Assert.Contains ("href=\"res/css/bootstrap.css\"", output);
            // The worker name is HTML-encoded: '<' becomes &lt;, '>' becomes &gt; and '&' becomes
            // &amp;.
            Assert.Contains ("worker-title alive\"><i class=\"icon-bookmark\"></i>alice.garage &lt;old&gt; &amp; slow</h3>", output);
            Assert.Contains ("worker-title dead\"><i class=\"icon-bookmark\"></i>alice.rig2</h3>", output);
            // Checks positions in the output: garage comes before rig2, and rig2 comes before
            // rig1.
            Assert.True (output.IndexOf ("&amp; slow") < output.IndexOf ("alice.rig2") && output.IndexOf ("alice.rig2") < output.IndexOf ("alice.rig1"));
            Assert.Contains ("top:171px;left:31px;\">1234.6</span>", output);
            Assert.Contains ("top:214px;left:31px;\">0.52345</span>", output);
            Assert.Contains ("top:258px;left:31px;\">12.5</span>", output);
        }

        [Fact]
        public void GearOpensTheSettingsAndTheSliderSnapsDownToWholeHours ()
        {
            var home = HomeWithKey ("alice");
            using (var app = Start (home)) {
                // The slider value 3.8 snaps down to 3, and the timer becomes 3 × 3600 = 10800 s
                // after the refresh.
                var output = app.WaitFor ("[timer] every 14400 s").Type ("tap gear").WaitFor ("[segue] showInfo to FlipsideViewController")
                    .WaitFor ("[draw] background.png").Type ("slide sldInterval 3.8").WaitFor (Updated).WaitFor ("[timer] every 10800 s")
                    .Type ("show").Quit ();
                Assert.Contains ("txtApiKey: alice\nlblCheckInterval: Check every 3 hour(s)\nsldInterval: 3 (1 to 24)", output);
            }
            // A second launch in the same home starts at 10800 s, so the new interval was stored.
            using (var app = Start (home))
                app.WaitFor ("[timer] every 10800 s");
        }

        [Fact]
        public void PastedKeyBecomesTheKeyAndRefreshesThatAccount ()
        {
            using var app = Start ();
            // The paste takes the pasteboard text as the key and refreshes that account without
            // needing done.
            var output = app.Type ("pasteboard bob", "tap paste").WaitFor (Updated).WaitFor ("[timer] every 14400 s")
                .Type ("show", "tap done", "show").Quit ();
            Assert.Contains ("txtApiKey: bob\n", output);
            Assert.Contains ("lblTotalRate: 415\nlblMinersRunning: 1\nlblMinersIdle: 2\n", output);
        }

        [Fact]
        public void EachSwitchStoresTheSettingOfItsTag ()
        {
            using var app = Start ();
            // Payout ends off; downtime is switched off and then back on, so it ends on. The check
            // pairs each ending state with its tag.
            var output = app.Type ("switch tglDowntimeNotifications off", "switch tglPayoutNotifications off", "switch tglDowntimeNotifications on",
                "tap done", "tap info", "show").Quit ();
            Assert.Contains ("tglPayoutNotifications: off, tag 1\ntglDowntimeNotifications: on, tag 2\n", output);
        }

        [Fact]
        public void BecomingActiveCancelsTheNotificationsAndClearsTheBadge ()
        {
            using var app = Start ();
            // The cancellation is expected at launch and again after "activate".
            app.WaitFor ("[notifications cancelled]").Type ("activate", "show").WaitFor ("[notifications cancelled]").WaitFor ("badge 0");
        }

        [Fact]
        public void VisitingThePoolSiteZoomsWhitensAndOpensTheReferralUrlAndAReturnUndoesTheZoom ()
        {
            using var app = Start ();
            var output = app.Type ("tap done", "tap visit_db", "show", "activate", "show").Quit ();
            Assert.Contains ("[open] http://deepbit.net?ref=REFERRAL_ID\n", output);
            Assert.Contains ("view: MainView, scale 1.25, background white\n", output);
            // The search starts at the first "scale 1.25", so it only matches a later "scale 1,"
            // line, after the return. "scale 1.25" itself has '.' after the 1 and cannot match.
            Assert.Contains ("view: MainView, scale 1,", output.Substring (output.IndexOf ("scale 1.25")));
        }

        [Fact]
        public void AdBannerLoadsAlongTheBottomThroughTheTouchMobBinding ()
        {
            using var app = Start ();
            var output = app.Type ("tap done", "show").Quit ();
            Assert.Contains ("[ad] request for ca-app-pub-0000000000000000/0000000000 from MainViewController", output);
            // The banner runs from Y=428 down to 428 + 50 = 478.
            Assert.Contains ("ad banner ca-app-pub-0000000000000000/0000000000 at {X=0,Y=428,Width=320,Height=50}", output);
        }

        [Fact]
        public void AnEmptyKeyAsksForOneWithoutFetching ()
        {
            using var app = Start ();
            // The alert is the only thing waited for; the empty key stops the refresh before any
            // request.
            app.Type ("tap done", "tap refresh").WaitFor ("[alert] API Key Needed: You must specify an API key in the settings area.");
        }

        [Fact]
        public void AnUnknownKeyGivesTheErrorAlertAndTheLabelsKeepTheLastData ()
        {
            using var app = Start (HomeWithKey ("alice"));
            // "nobody" replaces alice's key, and the error alert is expected. The check then finds
            // alice's last figures still on the labels.
            var output = app.WaitFor ("[timer]").Type ("tap gear", "pasteboard nobody", "tap paste").WaitFor ("[alert] Error: An error occured fetching data.")
                .Type ("tap done", "show").Quit ();
            Assert.Contains ("lblTotalRate: 1,235\nlblMinersRunning: 2\nlblMinersIdle: 1\n", output);
        }

        [Fact]
        public void AMalformedAnswerGivesTheErrorAlertAndNoDataIsLogged ()
        {
            var folder = Directory.CreateTempSubdirectory ("bitwatch-api-").FullName;
            // Writes truncated JSON, an unclosed workers array, under the file name "broken".
            File.WriteAllText (Path.Combine (folder, "broken"), "{\"confirmed_reward\": 1, \"workers\": [");
            using var app = Start (apiUrl: "file://" + folder + "/{0}");
            // After the error alert, the output is also expected to name
            // System.ArgumentNullException.
            app.Type ("type txtApiKey broken", "tap done", "tap refresh").WaitFor ("[alert] Error: An error occured fetching data.")
                .WaitFor ("System.ArgumentNullException");
        }
    }
}
