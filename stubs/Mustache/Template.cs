// Stand-in for the Mustache template library the app was built with: hands on to Stubble.Core.
using System.Collections.Generic;
using Stubble.Core;
using Stubble.Core.Builders;

namespace Mustache
{
	public class Template
	{
		private static readonly StubbleVisitorRenderer Renderer = new StubbleBuilder().Build();
		private readonly string text;

		private Template(string text)
		{
			this.text = text;
		}

		public static Template Compile(string text)
		{
			return new Template(text);
		}

		public string Render(object data, Dictionary<string, string> partials)
		{
			return partials == null ? Renderer.Render(text, data) : Renderer.Render(text, data, partials);
		}
	}
}
