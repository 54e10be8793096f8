/*
 * Runs a Markdown toolbar for an EditText. Bold and italic wrap the current selection directly.
 * Links, photos, recipes and help are handed to the Callback, and the caller returns the chosen
 * values through InsertLink, InsertPhotos or InsertRecipeLink. Every insertion replaces the
 * current selection and moves the cursor after the inserted text.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Paprika.Android.Extensions;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Views
{
	public class MarkdownTools
	{
		ViewGroup View;
		ImageButton BoldButton;
		ImageButton ItalicButton;
		ImageButton LinkButton;
		ImageButton RecipesButton;
		ImageButton ImageButton;
		ImageButton HelpButton;
		ImageButton ClearButton;
		/// <summary>
		/// Must be assigned by the owner before any button is used or any Insert method is called.
		/// </summary>
		public EditText EditText;
		Callback callback;

		/// <summary>
		/// True only after Hide, or when the layout itself starts as Gone.
		/// </summary>
		public bool AreHidden => View.Visibility == ViewStates.Gone;

		public MarkdownTools(ViewGroup view, Callback callback) {
			View = view;
			this.callback = callback;

			BoldButton = view.FindViewById<ImageButton>(Resource.Id.BoldButton);
			ItalicButton = view.FindViewById<ImageButton>(Resource.Id.ItalicButton);
			LinkButton = view.FindViewById<ImageButton>(Resource.Id.LinkButton);
			RecipesButton = view.FindViewById<ImageButton>(Resource.Id.RecipesButton);
			ImageButton = view.FindViewById<ImageButton>(Resource.Id.ImageButton);
			HelpButton = view.FindViewById<ImageButton>(Resource.Id.HelpButton);
			ClearButton = view.FindViewById<ImageButton>(Resource.Id.ClearButton);

			RecipesButton.Click += RecipesButton_Click;
			BoldButton.Click += BoldButton_Click;
			ItalicButton.Click += ItalicButton_Click;
			LinkButton.Click += LinkButton_Click;
			ImageButton.Click += ImageButton_Click;
			HelpButton.Click += HelpButton_Click;
			ClearButton.Click += ClearButton_Click;
		}

		public void Show() {
			View.Visibility = ViewStates.Visible;
		}

		public void Hide() {
			View.Visibility = ViewStates.Gone;
		}

		void HelpButton_Click(object sender, EventArgs e) {
			callback.ShowMarkdownHelpDialog();
		}

		void ImageButton_Click(object sender, EventArgs e) {
			callback.ShowMarkdownImagesDialog();
		}

		void LinkButton_Click(object sender, EventArgs e) {
			// Passes the selected text, or an empty string when nothing is selected.
			callback.ShowMarkdownLinkDialog(TextSelection);
		}

		void ItalicButton_Click(object sender, EventArgs e) {
		InsertMarkdown("_", true);
		}

		void BoldButton_Click(object sender, EventArgs e) {
		InsertMarkdown("**", true);
		}

		void RecipesButton_Click(object sender, EventArgs e) {
			callback.ShowMarkdownRecipesDialog();
		}

		/// <summary>
		/// Only hides the toolbar; the text is not touched.
		/// </summary>
		void ClearButton_Click(object sender, EventArgs e) {
			Hide();
		}

		/// <summary>
		/// Example: a selection from 4 to 9 returns Substring(4, 5).
		/// </summary>
		string TextSelection
		{
			get {
				if (!EditText.HasSelection) return "";
				return EditText.Text.Substring(EditText.SelectionStart, EditText.SelectionEnd - EditText.SelectionStart);
			}
		}

		string EscapeBrackets(string s) {
			// Escapes both brackets so names cannot close the Markdown brackets early, for example
			// "a[b]" becomes "a\[b\]".
			return s.Replace("]", @"\]").Replace("[", @"\[");
		}

		string EscapeParentheses(string s) {
			return s.Replace(")", @"\)").Replace("(", @"\(");
		}

		/// <summary>
		/// With "salt" selected, bold gives "**salt**". With no selection, only a single "**" is
		/// inserted at the cursor.
		/// </summary>
		void InsertMarkdown(string markdownText, bool surroundsSelection = true) {
			var selection = TextSelection;
			var insertion = $"{markdownText}{selection}{(surroundsSelection && selection.Length > 0 ? markdownText : "")}";
			InsertText(insertion);
		}

		/// <summary>
		/// Replaces the span from start to end (equal when only a cursor is set) and then moves the
		/// cursor after the insertion. For example, start 4 with a 6-character insertion leaves the
		/// cursor at 10.
		/// </summary>
		void InsertText(string insertion) {
			var start = EditText.SelectionStart;
			var end = EditText.SelectionEnd;

			var text = EditText.Text;
			text = text.Replace(start, end, insertion);
			EditText.Text = text;
			EditText.SetSelection(start + insertion.Length);
		}

		/// <summary>
		/// Each photo becomes [photo:name], joined by single spaces; an empty list inserts an empty
		/// string.
		/// </summary>
		public void InsertPhotos(List<RecipePhoto> photos) {
			var photoTexts = new List<string>();
			foreach(var photo in photos) {
				var photoName = EscapeBrackets(photo.Name);
				photoTexts.Add($"[photo:{photoName}]");
			}
			var markdown = String.Join(" ", photoTexts);
			InsertText(markdown);
		}

		public void InsertLink(string title, string url) {
			// Parenthesis must be escaped otherwise it'll prevent the url from being displayed when wrapped
			// inside parethesis. Brackets don't have the same limitation.
			var escapedUrl = EscapeParentheses(url);
			// A "]" in the title would otherwise end the link text early.
			var escapedTitle = EscapeBrackets(title);
			var markdown = $"[{escapedTitle}]({escapedUrl})";
			InsertText(markdown);
		}

    	/// <summary>
    	/// Inserts a reference such as [recipe:Soup] using the escaped recipe name.
    	/// </summary>
    	public void InsertRecipeLink(Recipe recipe) {
    		var escapedName = EscapeBrackets(recipe.Name);
    		string markdown = $"[recipe:{escapedName}]";
    		InsertText(markdown);
    	}

		/// <summary>
		/// Implemented by the owner to open the dialogs whose results come back through the public
		/// Insert methods.
		/// </summary>
		public interface Callback
		{
			void ShowMarkdownLinkDialog(string selection);
			void ShowMarkdownImagesDialog();
			void ShowMarkdownRecipesDialog();
			void ShowMarkdownHelpDialog();
		}
	}
}
