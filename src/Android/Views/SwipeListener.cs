/*
 * Turns any fling into a left or right swipe call on the layout's callback, and does nothing when
 * that callback is null.
 */
namespace Paprika.Android.Views;

using global::Android.Views;

public class SwipeListener : GestureDetector.SimpleOnGestureListener
{
    SwipeableLinearLayout Layout;

    public SwipeListener(SwipeableLinearLayout layout)
    {
        Layout = layout;
    }

    public override bool OnDown(MotionEvent e)
    {
        // Returning true on down lets the detector go on to report the fling.
        return true;
    }

    public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
    {
        // Any fling with an x velocity of zero or more counts as a right swipe, including mostly
        // vertical ones.
        if (velocityX < 0)
        {
            Layout.Callback?.OnSwipeLeft();
        }
        else
        {
            Layout.Callback?.OnSwipeRight();
        }
        return true;
    }
}
