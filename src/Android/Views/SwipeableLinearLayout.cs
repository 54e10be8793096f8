/*
 * Lets a horizontal drag inside a LinearLayout be taken from its children and handled by the
 * layout itself. OnInterceptTouchEvent measures each drag from where the touch went down. Once the
 * drag clears the touch slop horizontally, the layout claims it, and later events go to
 * OnTouchEvent and its GestureDetector.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Paprika.Android.Views
{
    public class SwipeableLinearLayout : LinearLayout
    {
        public interface ICallback
        {
            void OnSwipeLeft();
            void OnSwipeRight();
        }

        public ICallback Callback { get; set; }

        GestureDetector SwipeDetector;
        SwipeListener SwipeListener;
        /// <summary>
        /// LastX and LastY are set only on Down, so each delta is measured from the touch-down
        /// point rather than from the previous move.
        /// </summary>
        int LastX, LastY, ScaledTouchSlop;

        public SwipeableLinearLayout(Context context) : base(context) { Initialize(); }
        public SwipeableLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public SwipeableLinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        void Initialize() {
            SwipeListener = new SwipeListener(this);
            SwipeDetector = new GestureDetector(Context, SwipeListener);
            ScaledTouchSlop = ViewConfiguration.Get(Context).ScaledTouchSlop;
        }

        public override bool OnInterceptTouchEvent(MotionEvent e) {
            if (e.Action == MotionEventActions.Down) {
                LastX = (int) e.GetX();
                LastY = (int) e.GetY();
            }
            var currentX = (int)e.GetX();
            var currentY = (int)e.GetY();
            var deltaX = Math.Abs(currentX - LastX);
            var deltaY = Math.Abs(currentY - LastY);

            // Strict comparisons keep pure diagonals with children; with slop 16, down at
            // (100,200) and a move to (130,210), deltaX 30 beats both 16 and deltaY 10.
            bool swipe = deltaX > ScaledTouchSlop && deltaX > deltaY;
            if (e.Action == MotionEventActions.Move && swipe)
                return true;
            // On Down both deltas are zero, so children always receive the initial touch.
            return false;
        }

        public override bool OnTouchEvent(MotionEvent e) {
            return SwipeDetector.OnTouchEvent(e);
        }
    }
}
