/*
 * Root view of the settings screen, which paints background.png scaled into each rectangle it is
 * asked to redraw.
 */
using System.Drawing;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace BitWatch
{
	[Register("FlipsideView")]
    public class FlipsideView : UIView
    {
        public override void Draw(RectangleF rect)
        {
            UIImage img = UIImage.FromFile("background.png");
            img.Draw(rect);
        }
    }
}
