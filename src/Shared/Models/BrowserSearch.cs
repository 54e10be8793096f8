/*
 * Plain data holder for a saved search: id, title, URL and optional creation time.
 */
using System;

namespace Paprika.Shared.Models
{
	public class BrowserSearch
	{
		public long Id { get; set; }
		public string Title { get; set; }
		public string Url { get; set; }
		public DateTime? Created { get; set; }
	}
}
