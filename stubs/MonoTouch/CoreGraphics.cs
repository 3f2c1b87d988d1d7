/*
 * Stand-in for iOS: MonoTouch.CoreGraphics, called members only.
 */
namespace MonoTouch.CoreGraphics
{
    public struct CGAffineTransform
    {
        public float xx, yy;

        public static CGAffineTransform MakeIdentity () => MakeScale (1, 1);

        public static CGAffineTransform MakeScale (float sx, float sy) => new CGAffineTransform { xx = sx, yy = sy };
    }
}
