/*
 * A gesture listener that reports every double tap as handled by returning true.
 */
using Android.Views;

namespace Tortenix.Droid.Listeners
{
    public class DoubleTabListener : GestureDetector.SimpleOnGestureListener
    {
        public DoubleTabListener() : base()
        {
        }


        public override bool OnDoubleTap(MotionEvent e)
        {
            return true;
        }
    }
}
