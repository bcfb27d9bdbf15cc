using System;

namespace Evbedex.GUI {
	/// <summary>
	/// Options for how HTML files are filtered for the index.
	/// </summary>
	public class HTMLOptions {

		/// <summary>
		/// When true the HTML filter keeps the markup, so tag names and attributes are indexed
		/// with the text. Off by default: tags are stripped and only the text is indexed.
		/// </summary>
		public static bool IndexTags = false;
	}
}
