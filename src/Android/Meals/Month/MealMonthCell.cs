/*
 * Draws one day cell of the month grid straight onto a canvas from prebuilt text layouts rather
 * than from child views. After each layout the cell measures its height in dp and picks one of
 * three modes. Up to 54 dp it shows a centred large day number with small coloured dots. Up to 62
 * dp it shows a left-aligned smaller number with larger dots. Above that it shows the number
 * followed by one line per meal name. Every Invalidate call rebuilds the layouts from Date,
 * IsCurrentMonth and Meals, so callers set those properties and then invalidate; OnDraw only
 * paints what was built.
 */
using Android.Content;
using Android.Text;
using Android.Text.Style;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using System.Collections.Generic;
using System;
using Paprika.Android.Extensions;
using Paprika.Android.Utils;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Meals;

namespace Paprika.Android.Meals.Month
{
    public class MealMonthCell : View
    {
        public DateTime? Date { get; set; }
        public bool IsCurrentMonth { get; set; }
        public List<Meal> Meals { get; set; } = new List<Meal>();

        private StaticLayout dateLabel;
        private StaticLayout dotsLabel;
        private List<StaticLayout> mealLabels;

        /// <summary>
        /// Set in OnLayout from the cell height; they choose the text sizes, which labels
        /// Invalidate builds and what OnDraw paints.
        /// </summary>
        private bool IsSmall;
        private bool ShowDots;

        public const int SMALL = 54;
        public const int MEDIUM = 62;
        /// <summary>
        /// XINSET is used as raw pixels, both as each label's horizontal offset and, doubled, as
        /// the amount taken off the meal label width.
        /// </summary>
        public const int XINSET = 8;

        public MealMonthCell(Context context) : base(context) { Initialize(); }
        public MealMonthCell(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public MealMonthCell(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        void Initialize()
        {
            var outValue = new TypedValue();
            Context.Theme.ResolveAttribute(global::Android.Resource.Attribute.SelectableItemBackground, outValue, true);
            Drawable drawable = Context.GetDrawable(outValue.ResourceId);
            // Foreground is only assigned on API 23 and later, so older devices get the cell
            // background but no selectable-item foreground.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                Foreground = drawable;
            }
            SetBackgroundResource(Resource.Drawable.month_view_cell_background);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (ShowDots)
            {
                // Centres the date vertically and lifts it by 10 px; for example, a 150 px cell
                // with a 40 px date layout gives 75 - 20 - 10 = 45. The dots are then drawn 6 px
                // below a point half a dots line above the date layout's bottom, so they sit tight
                // under the number.
                var yOffset = Height / 2 - dateLabel.Height / 2 - 10;
                canvas.Save();
                canvas.Translate(0, yOffset);
                dateLabel.Draw(canvas);
                canvas.Restore();

                canvas.Save();
                canvas.Translate(0, yOffset + dateLabel.Height - dotsLabel.Height / 2 + 6);
                dotsLabel.Draw(canvas);
                canvas.Restore();
            }
            else
            {
                canvas.Save();
                canvas.Translate(XINSET, 4);
                dateLabel.Draw(canvas);
                canvas.Restore();

                // Meal labels stack directly under the date label, each one moved down by the
                // heights of all labels above it. Every meal gets a label, however many fit in the
                // cell.
                var sum = dateLabel.Height;
                foreach (var label in mealLabels)
                {
                    canvas.Save();
                    canvas.Translate(XINSET, sum);
                    label.Draw(canvas);
                    canvas.Restore();
                    sum += label.Height;
                }
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            // Example: a 58 dp cell is not small but shows dots, a 50 dp cell is small and shows
            // dots, and a 70 dp cell lists meal names.
            var height = Context.PxToDp(Height);
            IsSmall = height <= SMALL;
            ShowDots = height <= MEDIUM;

            // Rebuilds the labels now that the mode flags and Width match the new layout.
            Invalidate();
        }

        public override void Invalidate()
        {
            base.Invalidate();

            // Each call allocates fresh layouts from the current properties and Width. OnDraw
            // reads dateLabel plus either dotsLabel or mealLabels, depending on ShowDots.
            BuildDateLabel();
            if (ShowDots) BuildDotsLabel();
            else BuildMealLabels();
        }

        void BuildDateLabel()
        {
            // A null Date yields an empty label.
            var dateOfMonth = Date?.ToDayOfMonthString() ?? "";
            var textSize = IsSmall ? 18 : 13;
            var alignment = IsSmall ? global::Android.Text.Layout.Alignment.AlignCenter : global::Android.Text.Layout.Alignment.AlignNormal;

            var textPaint = new TextPaint() { AntiAlias = true };
            textPaint.SetTypeface(Typeface.DefaultBold);
            textPaint.TextSize = this.Context.DpToPx(textSize);
            // Today takes the accent colour even outside the current month. Other days use the
            // normal text colour inside the shown month and the outline colour outside it.
            if (Date != null && DateTime.Today.IsSameDay(Date.Value)) textPaint.Color = Context.GetColorObj(Resource.Color.colorAccent);
            else if (this.IsCurrentMonth) textPaint.Color = Context.GetColorObj(Resource.Color.colorOnBackground);
            else textPaint.Color = Context.GetColorObj(Resource.Color.colorOutline);

            if ((int)Build.VERSION.SdkInt >= 23)
            {
                // API 23 and later use the builder. The older constructor below gets the same
                // text, width, alignment and end ellipsis, with Width as the ellipsizing width.
                dateLabel = StaticLayout.Builder.Obtain(dateOfMonth, 0, dateOfMonth.Length, textPaint, Width)
                .SetAlignment(alignment)
                .SetEllipsize(TextUtils.TruncateAt.End)
                .SetMaxLines(1)
                .Build();
            }
            else
            {
                dateLabel = new StaticLayout(dateOfMonth, 0, dateOfMonth.Length, textPaint, Width, alignment, 1, 0, true, TextUtils.TruncateAt.End, Width);
            }
        }

        void BuildDotsLabel()
        {
            var mealsByType = MealManager.Shared.SortMealsByType(Meals);
            // There is one bullet per meal type present on the day, not one per meal, and each
            // bullet takes the colour of its type.
            var spanned = new SpannableString(new string('•', mealsByType.Count));

            var textSize = IsSmall ? 24 : 30;

            var i = 0;
            foreach (MealType type in mealsByType.Keys)
            {
                // Only the first six bullets receive a type colour span; any further bullets keep
                // the paint's default colour.
                if (i > 5) break;

                var color = Colors.Parse(type.Color);
                spanned.SetSpan(new ForegroundColorSpan(color), i, i + 1, SpanTypes.ExclusiveExclusive);
                i++;
            }

            var textPaint = new TextPaint() { AntiAlias = true };
            textPaint.SetTypeface(Typeface.DefaultBold);
            textPaint.TextSize = this.Context.DpToPx(textSize);

            if ((int)Build.VERSION.SdkInt >= 23)
            {
                dotsLabel = StaticLayout.Builder.Obtain(spanned, 0, spanned.Length(), textPaint, Width)
                .SetAlignment(global::Android.Text.Layout.Alignment.AlignCenter)
                .SetMaxLines(1)
                .Build();
            }
            else
            {
                dotsLabel = new StaticLayout(spanned, 0, spanned.Length(), textPaint, Width, global::Android.Text.Layout.Alignment.AlignCenter, 1, 0, true, null, Width);
            }
        }

        void BuildMealLabels()
        {
            mealLabels = new List<StaticLayout>();

            // Leaves XINSET on both sides, so a name ellipsized at the end still fits between the
            // insets.
            var width = Width - 2 * XINSET;
            foreach (Meal meal in Meals)
            {
                string text = meal.DisplayName;
                var type = MealManager.Shared.GetType(meal);

                var textPaint = new TextPaint();
                textPaint.TextSize = this.Context.DpToPx(12);
                textPaint.AntiAlias = true;
                // Each name gets its own TextPaint at 12 dp, coloured by its meal type.
                textPaint.Color = Colors.Parse(type.Color);

                StaticLayout layout = null;
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    layout = StaticLayout.Builder.Obtain(text, 0, text.Length, textPaint, width).
                    SetAlignment(global::Android.Text.Layout.Alignment.AlignNormal).
                    SetEllipsize(TextUtils.TruncateAt.End).
                    SetMaxLines(1).
                    Build();
                }
                else
                {
                    layout = new StaticLayout(text, 0, text.Length, textPaint, width, global::Android.Text.Layout.Alignment.AlignNormal, 1, 0, true, TextUtils.TruncateAt.End, width);
                }

                mealLabels.Add(layout);
            }
        }
    }
}
