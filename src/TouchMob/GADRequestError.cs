using MonoTouch.CoreGraphics;
using MonoTouch.CoreLocation;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;

namespace TouchMob {
	[BaseType (typeof(NSError))]
	public partial interface GADRequestError {

    }
}
