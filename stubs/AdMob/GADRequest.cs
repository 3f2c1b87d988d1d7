/*
 * Stand-in for the ad service's SDK: an ad request with no targeting.
 */
using MonoTouch.Foundation;

namespace TouchMob
{
    public class GADRequest : NSObject { }
}
