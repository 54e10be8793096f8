/*
 * Lays out 42 day cells as a fixed grid of six rows by seven columns with one-pixel gaps, and
 * paints dividers into those gaps. The cells are created once in Initialize and never added or
 * removed, so child index i is both the grid position and the index reported through ItemClick.
 * Tapping a cell clears Activated on all cells, activates the tapped one, then raises ItemClick
 * with its index.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using AndroidX.Core.Content;
using Paprika.Android.Extensions;

namespace Paprika.Android.Meals.Month
{
    class MealMonthView : ViewGroup
    {
        Drawable divider;
        public event EventHandler<int> ItemClick;

        int numberOfWeeks = 6;
        int daysInWeek = 7;
        int columnSpacing = 1;
        int rowSpacing = 1;

        public MealMonthView(Context context) : base(context) { Initialize(); }
        public MealMonthView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public MealMonthView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        void Initialize()
        {
            // A ViewGroup skips OnDraw unless this is cleared, and the dividers are painted there.
            SetWillNotDraw(false);
            divider = ContextCompat.GetDrawable(Context, Resource.Drawable.month_view_divider);

            for (int i = 0; i < 42; i++)
            {
                var cell = new MealMonthCell(Context);
                cell.Click += CellClicked;
                AddView(cell);
            }
        }

        void CellClicked(object sender, EventArgs e)
        {
            for (int i = 0; i < 42; i++)
            {
                GetChildAt(i).Activated = false;
            }

            var cell = (MealMonthCell)sender;
            cell.Activated = true;

            var index = IndexOfChild(cell);
            ItemClick?.Invoke(this, index);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            try
            {
                // Reading Bounds on a disposed managed wrapper throws ObjectDisposedException; in
                // that case the divider drawable is loaded again before drawing.
                _ = divider.Bounds;
            }
            catch (ObjectDisposedException)
            {
                divider = ContextCompat.GetDrawable(Context, Resource.Drawable.month_view_divider);
            }

            // Draw vertical dividers
            for (int i = 1; i < daysInWeek; i++)
            {
                // Vertical dividers take the left edge of the first-row cell in each of columns 1
                // to 6 and fill the one-pixel gap to its left across the full height.
                var v = GetChildAt(i);

                var top = 0;
                var bottom = Height;
                var right = v.Left;
                var left = right - columnSpacing;

                divider.SetBounds(left, top, right, bottom);
                divider.Draw(canvas);
            }

            // Draw horizontal dividers
            for (int i = 1; i < numberOfWeeks; i++)
            {
                // Horizontal dividers take the first cell of each of rows 1 to 5 and fill the gap
                // just above it across the full width.
                var v = GetChildAt(i * daysInWeek);

                var left = 0;
                var right = Width;
                var bottom = v.Top;
                var top = bottom - rowSpacing;

                divider.SetBounds(left, top, right, bottom);
                divider.Draw(canvas);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var horizontalSpacingTotal = (daysInWeek - 1) * columnSpacing;
            var w = Width;
            var cellWidth = ((w) - horizontalSpacingTotal) / daysInWeek;
            // Leftover pixels from integer division go one each to the first columns. For example,
            // a width of 1080 gives (1080 - 6) / 7 = 153 and 1080 - 1071 - 6 = 3, so columns 0 to
            // 2 are 154 px wide. Rows share out leftover height the same way.
            var cellWidthPlus = w - cellWidth * daysInWeek - horizontalSpacingTotal;

            var verticalSpacingTotal = (numberOfWeeks - 1) * rowSpacing;
            var h = Height;
            var cellHeight = ((h) - verticalSpacingTotal) / numberOfWeeks;
            var cellHeightPlus = h - cellHeight * numberOfWeeks - verticalSpacingTotal;

            var childLeft = 0;
            var childTop = 0;

            for (int i = 0; i < numberOfWeeks; i++)
            {
                var rowPlus = i < cellHeightPlus ? 1 : 0;

                for (int j = 0; j < daysInWeek; j++)
                {
                    var plus = j < cellWidthPlus ? 1 : 0;
                    var position = (i * daysInWeek) + j;

                    GetChildAt(position).Layout(childLeft, childTop, childLeft + cellWidth + plus, childTop + cellHeight + rowPlus);
                    childLeft += cellWidth + plus + columnSpacing;
                }

                childLeft = 0;
                childTop += cellHeight + rowPlus + rowSpacing;
            }
        }
    }
}
