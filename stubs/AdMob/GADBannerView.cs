/*
 * Stand-in for the ad service's SDK: the banner view that the TouchMob binding exposes. It keeps
 * its unit ID and root controller, and a load prints one [ad] line and shows no ad.
 */
using System;
using MonoTouch.UIKit;

namespace TouchMob
{
    public class GADBannerView : UIView
    {
        public string AdUnitID { get; set; }
        public UIViewController RootViewController { get; set; }

        public void LoadRequest (GADRequest request)
        {
            Console.WriteLine ("[ad] request for {0} from {1}, no ad shown", AdUnitID, RootViewController?.GetType ().Name);
        }

        public override string ToString () => "ad banner " + AdUnitID + " at " + Frame;
    }
}
