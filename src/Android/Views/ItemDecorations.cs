/*
 * Three RecyclerView decorations. LineItemDecoration reserves and draws a divider under each
 * child. EmptySectionItemDecoration adds 44dp below empty sections of a SectionedRecyclerAdapter.
 * GridDividerItemDecoration reserves space left of and above grid cells, then draws the column and
 * row dividers into that space.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Database;
using Paprika.Shared.Models;

namespace Paprika.Android.Views
{
	class LineItemDecoration: RecyclerView.ItemDecoration {
		Drawable Divider;
		public LineItemDecoration(Drawable divider) {
			Divider = divider;
		}

		/// <summary>
		/// Reused for every child on each draw instead of allocating a new Rect.
		/// </summary>
		Rect Bounds = new Rect();
		public override void OnDraw(Canvas canvas, RecyclerView parent, RecyclerView.State state) {
			// Save and Restore keep the padding clip below from affecting later drawing on the
			// canvas.
			canvas.Save();

			int left, right;
			if (parent.ClipToPadding) {
				left = parent.PaddingLeft;
				right = parent.Width - parent.PaddingRight;
				canvas.ClipRect(left, parent.PaddingTop, right, parent.Height - parent.PaddingBottom);
			} else {
				left = 0;
				right = parent.Width;
			}

			var childCount = parent.ChildCount;
			for (var i = 0; i < childCount; i++) {
				var child = parent.GetChildAt(i);
				parent.GetDecoratedBoundsWithMargins(child, Bounds);
				// Adding TranslationY makes the divider follow items while they animate.
				var bottom = Bounds.Bottom + (int)Math.Round(child.TranslationY);
				// The divider fills the bottom strip that GetItemOffsets reserves.
				var top = bottom - Divider.IntrinsicHeight;

				Divider.SetBounds(left, top, right, bottom);
				Divider.Draw(canvas);
			}

			canvas.Restore();
		}

		public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state) {
			outRect.Set(0, 0, 0, Divider.IntrinsicHeight);
		}
	}

	class EmptySectionItemDecoration : RecyclerView.ItemDecoration {
		public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state) {
			base.GetItemOffsets(outRect, view, parent, state);
			// An item being removed or not yet bound has no adapter position and gets no extra
			// space. The cast assumes the adapter is a SectionedRecyclerAdapter.
			var position = parent.GetChildViewHolder(view).AdapterPosition;
			if(position != RecyclerView.NoPosition) {
				var section = (parent.GetAdapter() as SectionedRecyclerAdapter).GetItem(position) as SectionInfo;
				if(section != null && section.Objects.Count == 0) {
					var height = parent.Context.DpToPx(44);
					outRect.Bottom += height;
				}
			}
		}
	}

	class GridDividerItemDecoration : RecyclerView.ItemDecoration {
		Drawable divider;
		int columns;
		public GridDividerItemDecoration(Drawable divider, int columns) : base() {
			this.divider = divider;
			this.columns = columns;
		}

		public override void OnDraw(Canvas canvas, RecyclerView parent, RecyclerView.State state) {
			DrawColumnDividers(canvas, parent);
			DrawRowDividers(canvas, parent);
		}

		public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state) {
			base.GetItemOffsets(outRect, view, parent, state);
			var childIndex = parent.GetChildAdapterPosition(view);
			// Example with 3 columns: position 4 is in column 1 and gets a left gap, and because 4
			// ≥ 3 it also gets a top gap for the row divider.
			var col = childIndex % columns;

			if(col > 0) {
				outRect.Left = divider.IntrinsicWidth;
			}
			if(childIndex >= columns) {
				outRect.Top = divider.IntrinsicHeight;
			}
		}

		void DrawColumnDividers(Canvas canvas, RecyclerView parent) {
			var top = parent.PaddingTop;
			var bottom = parent.Height - parent.PaddingBottom;

			// Takes the first row's children and draws each divider just left of the child's left
			// edge. The loop stops early when the first row has fewer children than columns.
			for(int col = 1; col < columns; col++) {
				var child = parent.GetChildAt(col);
				if (child == null) break;
				var right = child.Left;
				var left = right - divider.IntrinsicWidth;
				divider.SetBounds(left, top, right, bottom);
				divider.Draw(canvas);
			}
		}

		void DrawRowDividers(Canvas canvas, RecyclerView parent) {
			var left = parent.PaddingLeft;
			var right = parent.Width - parent.PaddingRight;

			var childCount = parent.ChildCount;
			// Integer division ignores a partial last row. For example, 7 children in 3 columns
			// gives 2 rows, so one divider is drawn above child 3 and none above child 6.
			var rows = (childCount / columns);

			for (int row = 1; row < rows; row++) {
				var child = parent.GetChildAt(row * columns);
				var bottom = child.Top;
				var top = bottom - divider.IntrinsicHeight;

				divider.SetBounds(left, top, right, bottom);
				divider.Draw(canvas);
			}
		}
	}
}
