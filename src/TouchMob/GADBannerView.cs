using MonoTouch.CoreGraphics;
using MonoTouch.CoreLocation;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace TouchMob {
	[BaseType (typeof(UIView))]
	public partial interface GADBannerView {
		// -(void)loadRequest:(GADRequest *)Request;
		[Export ("loadRequest:")]
		void LoadRequest (GADRequest Request);

		// @property (nonatomic, copy) NSString * adUnitID;
        [Export("setAdUnitID:")]
		string AdUnitID { set; }

		// @property (nonatomic, assign) UIViewController * rootViewController;
        [Export("setRootViewController:")]
		UIViewController RootViewController { set; }
	}

}
