/*
 * Builds font lookup tables once and uses them for PDF text layout and text conversion. The static
 * constructor turns the glyph-name tables into s_Glyphs, then into 256-entry code-to-character
 * arrays in s_Encodings, and fills the code page 1252 and HTML entity maps. The FontInfo methods
 * give each new font one of those arrays as its starting encoding, and SetEncoding then overrides
 * single codes from a /Differences string. Fonts without /Widths get a fixed width table chosen
 * from substrings of the base font name. The static helpers convert text to single bytes and back,
 * and resolve HTML entities to characters.
 */
using System;
using System.Collections;
using System.Globalization;

namespace PdfTools
{
	/// <summary>
	/// Font data the PDF text layout asks for: the standard encodings (by glyph name), the
	/// widths of the standard fonts for fonts that come without /Widths, and fonts made from
	/// them. Its statics turn the program's text into bytes and back, one byte for each
	/// character by Windows code page 1252 (the five codes it leaves unused stand for the
	/// control characters of the same number, so any byte comes back as it went), and give the
	/// characters of HTML entities.
	/// </summary>
	public class StandardFonts
	{
		#region Tables
		// Glyph names of codes 32 to 255 (no code below 32 has a glyph in these encodings).
		static readonly string[] StandardNames = {
			"space", "exclam", "quotedbl", "numbersign", "dollar", "percent", "ampersand", "quoteright",
			"parenleft", "parenright", "asterisk", "plus", "comma", "hyphen", "period", "slash",
			"zero", "one", "two", "three", "four", "five", "six", "seven",
			"eight", "nine", "colon", "semicolon", "less", "equal", "greater", "question",
			"at", "A", "B", "C", "D", "E", "F", "G",
			"H", "I", "J", "K", "L", "M", "N", "O",
			"P", "Q", "R", "S", "T", "U", "V", "W",
			"X", "Y", "Z", "bracketleft", "backslash", "bracketright", "asciicircum", "underscore",
			"quoteleft", "a", "b", "c", "d", "e", "f", "g",
			"h", "i", "j", "k", "l", "m", "n", "o",
			"p", "q", "r", "s", "t", "u", "v", "w",
			"x", "y", "z", "braceleft", "bar", "braceright", "asciitilde", null,
			null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null,
			null, "exclamdown", "cent", "sterling", "fraction", "yen", "florin", "section",
			"currency", "quotesingle", "quotedblleft", "guillemotleft", "guilsinglleft", "guilsinglright", "fi", "fl",
			null, "endash", "dagger", "daggerdbl", "periodcentered", null, "paragraph", "bullet",
			"quotesinglbase", "quotedblbase", "quotedblright", "guillemotright", "ellipsis", "perthousand", null, "questiondown",
			null, "grave", "acute", "circumflex", "tilde", "macron", "breve", "dotaccent",
			"dieresis", null, "ring", "cedilla", null, "hungarumlaut", "ogonek", "caron",
			"emdash", null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null,
			null, "AE", null, "ordfeminine", null, null, null, null,
			"Lslash", "Oslash", "OE", "ordmasculine", null, null, null, null,
			null, "ae", null, null, null, "dotlessi", null, null,
			"lslash", "oslash", "oe", "germandbls", null, null, null, null
		};
		/// <summary>
		/// Same layout as StandardNames, where entry i is code i + 32. Code 127 and codes 129, 141,
		/// 143, 144 and 157 are named bullet here, 160 is space and 173 is hyphen, so MakeEncoding
		/// gives these codes those characters.
		/// </summary>
		static readonly string[] WinAnsiNames = {
			"space", "exclam", "quotedbl", "numbersign", "dollar", "percent", "ampersand", "quotesingle",
			"parenleft", "parenright", "asterisk", "plus", "comma", "hyphen", "period", "slash",
			"zero", "one", "two", "three", "four", "five", "six", "seven",
			"eight", "nine", "colon", "semicolon", "less", "equal", "greater", "question",
			"at", "A", "B", "C", "D", "E", "F", "G",
			"H", "I", "J", "K", "L", "M", "N", "O",
			"P", "Q", "R", "S", "T", "U", "V", "W",
			"X", "Y", "Z", "bracketleft", "backslash", "bracketright", "asciicircum", "underscore",
			"grave", "a", "b", "c", "d", "e", "f", "g",
			"h", "i", "j", "k", "l", "m", "n", "o",
			"p", "q", "r", "s", "t", "u", "v", "w",
			"x", "y", "z", "braceleft", "bar", "braceright", "asciitilde", "bullet",
			"Euro", "bullet", "quotesinglbase", "florin", "quotedblbase", "ellipsis", "dagger", "daggerdbl",
			"circumflex", "perthousand", "Scaron", "guilsinglleft", "OE", "bullet", "Zcaron", "bullet",
			"bullet", "quoteleft", "quoteright", "quotedblleft", "quotedblright", "bullet", "endash", "emdash",
			"tilde", "trademark", "scaron", "guilsinglright", "oe", "bullet", "zcaron", "Ydieresis",
			"space", "exclamdown", "cent", "sterling", "currency", "yen", "brokenbar", "section",
			"dieresis", "copyright", "ordfeminine", "guillemotleft", "logicalnot", "hyphen", "registered", "macron",
			"degree", "plusminus", "twosuperior", "threesuperior", "acute", "mu", "paragraph", "periodcentered",
			"cedilla", "onesuperior", "ordmasculine", "guillemotright", "onequarter", "onehalf", "threequarters", "questiondown",
			"Agrave", "Aacute", "Acircumflex", "Atilde", "Adieresis", "Aring", "AE", "Ccedilla",
			"Egrave", "Eacute", "Ecircumflex", "Edieresis", "Igrave", "Iacute", "Icircumflex", "Idieresis",
			"Eth", "Ntilde", "Ograve", "Oacute", "Ocircumflex", "Otilde", "Odieresis", "multiply",
			"Oslash", "Ugrave", "Uacute", "Ucircumflex", "Udieresis", "Yacute", "Thorn", "germandbls",
			"agrave", "aacute", "acircumflex", "atilde", "adieresis", "aring", "ae", "ccedilla",
			"egrave", "eacute", "ecircumflex", "edieresis", "igrave", "iacute", "icircumflex", "idieresis",
			"eth", "ntilde", "ograve", "oacute", "ocircumflex", "otilde", "odieresis", "divide",
			"oslash", "ugrave", "uacute", "ucircumflex", "udieresis", "yacute", "thorn", "ydieresis"
		};
		/// <summary>
		/// Entry i is code i + 32, as above; a null entry leaves that code without a character.
		/// </summary>
		static readonly string[] MacRomanNames = {
			"space", "exclam", "quotedbl", "numbersign", "dollar", "percent", "ampersand", "quotesingle",
			"parenleft", "parenright", "asterisk", "plus", "comma", "hyphen", "period", "slash",
			"zero", "one", "two", "three", "four", "five", "six", "seven",
			"eight", "nine", "colon", "semicolon", "less", "equal", "greater", "question",
			"at", "A", "B", "C", "D", "E", "F", "G",
			"H", "I", "J", "K", "L", "M", "N", "O",
			"P", "Q", "R", "S", "T", "U", "V", "W",
			"X", "Y", "Z", "bracketleft", "backslash", "bracketright", "asciicircum", "underscore",
			"grave", "a", "b", "c", "d", "e", "f", "g",
			"h", "i", "j", "k", "l", "m", "n", "o",
			"p", "q", "r", "s", "t", "u", "v", "w",
			"x", "y", "z", "braceleft", "bar", "braceright", "asciitilde", null,
			"Adieresis", "Aring", "Ccedilla", "Eacute", "Ntilde", "Odieresis", "Udieresis", "aacute",
			"agrave", "acircumflex", "adieresis", "atilde", "aring", "ccedilla", "eacute", "egrave",
			"ecircumflex", "edieresis", "iacute", "igrave", "icircumflex", "idieresis", "ntilde", "oacute",
			"ograve", "ocircumflex", "odieresis", "otilde", "uacute", "ugrave", "ucircumflex", "udieresis",
			"dagger", "degree", "cent", "sterling", "section", "bullet", "paragraph", "germandbls",
			"registered", "copyright", "trademark", "acute", "dieresis", null, "AE", "Oslash",
			null, "plusminus", null, null, "yen", "mu", null, null,
			null, null, null, "ordfeminine", "ordmasculine", null, "ae", "oslash",
			"questiondown", "exclamdown", "logicalnot", null, "florin", null, null, "guillemotleft",
			"guillemotright", "ellipsis", "space", "Agrave", "Atilde", "Otilde", "OE", "oe",
			"endash", "emdash", "quotedblleft", "quotedblright", "quoteleft", "quoteright", "divide", null,
			"ydieresis", "Ydieresis", "fraction", "currency", "guilsinglleft", "guilsinglright", "fi", "fl",
			"daggerdbl", "periodcentered", "quotesinglbase", "quotedblbase", "perthousand", "Acircumflex", "Ecircumflex", "Aacute",
			"Edieresis", "Egrave", "Iacute", "Icircumflex", "Idieresis", "Igrave", "Oacute", "Ocircumflex",
			null, "Ograve", "Uacute", "Ucircumflex", "Ugrave", "dotlessi", "circumflex", "tilde",
			"macron", "breve", "dotaccent", "ring", "cedilla", "hungarumlaut", "ogonek", "caron"
		};
		// Glyph names with their characters: those of the encodings above, and the ligatures ff,
		// ffi and ffl.
		static readonly string[] GlyphNames = {
			"A", "\u0041", "AE", "\u00C6", "Aacute", "\u00C1", "Acircumflex", "\u00C2",
			"Adieresis", "\u00C4", "Agrave", "\u00C0", "Aring", "\u00C5", "Atilde", "\u00C3",
			"B", "\u0042", "C", "\u0043", "Ccedilla", "\u00C7", "D", "\u0044",
			"E", "\u0045", "Eacute", "\u00C9", "Ecircumflex", "\u00CA", "Edieresis", "\u00CB",
			"Egrave", "\u00C8", "Eth", "\u00D0", "Euro", "\u20AC", "F", "\u0046",
			"G", "\u0047", "H", "\u0048", "I", "\u0049", "Iacute", "\u00CD",
			"Icircumflex", "\u00CE", "Idieresis", "\u00CF", "Igrave", "\u00CC", "J", "\u004A",
			"K", "\u004B", "L", "\u004C", "Lslash", "\u0141", "M", "\u004D",
			"N", "\u004E", "Ntilde", "\u00D1", "O", "\u004F", "OE", "\u0152",
			"Oacute", "\u00D3", "Ocircumflex", "\u00D4", "Odieresis", "\u00D6", "Ograve", "\u00D2",
			"Oslash", "\u00D8", "Otilde", "\u00D5", "P", "\u0050", "Q", "\u0051",
			"R", "\u0052", "S", "\u0053", "Scaron", "\u0160", "T", "\u0054",
			"Thorn", "\u00DE", "U", "\u0055", "Uacute", "\u00DA", "Ucircumflex", "\u00DB",
			"Udieresis", "\u00DC", "Ugrave", "\u00D9", "V", "\u0056", "W", "\u0057",
			"X", "\u0058", "Y", "\u0059", "Yacute", "\u00DD", "Ydieresis", "\u0178",
			"Z", "\u005A", "Zcaron", "\u017D", "a", "\u0061", "aacute", "\u00E1",
			"acircumflex", "\u00E2", "acute", "\u00B4", "adieresis", "\u00E4", "ae", "\u00E6",
			"agrave", "\u00E0", "ampersand", "\u0026", "aring", "\u00E5", "asciicircum", "\u005E",
			"asciitilde", "\u007E", "asterisk", "\u002A", "at", "\u0040", "atilde", "\u00E3",
			"b", "\u0062", "backslash", "\u005C", "bar", "\u007C", "braceleft", "\u007B",
			"braceright", "\u007D", "bracketleft", "\u005B", "bracketright", "\u005D", "breve", "\u02D8",
			"brokenbar", "\u00A6", "bullet", "\u2022", "c", "\u0063", "caron", "\u02C7",
			"ccedilla", "\u00E7", "cedilla", "\u00B8", "cent", "\u00A2", "circumflex", "\u02C6",
			"colon", "\u003A", "comma", "\u002C", "copyright", "\u00A9", "currency", "\u00A4",
			"d", "\u0064", "dagger", "\u2020", "daggerdbl", "\u2021", "degree", "\u00B0",
			"dieresis", "\u00A8", "divide", "\u00F7", "dollar", "\u0024", "dotaccent", "\u02D9",
			"dotlessi", "\u0131", "e", "\u0065", "eacute", "\u00E9", "ecircumflex", "\u00EA",
			"edieresis", "\u00EB", "egrave", "\u00E8", "eight", "\u0038", "ellipsis", "\u2026",
			"emdash", "\u2014", "endash", "\u2013", "equal", "\u003D", "eth", "\u00F0",
			"exclam", "\u0021", "exclamdown", "\u00A1", "f", "\u0066", "ff", "\uFB00",
			"ffi", "\uFB03", "ffl", "\uFB04", "fi", "\uFB01", "five", "\u0035",
			"fl", "\uFB02", "florin", "\u0192", "four", "\u0034", "fraction", "\u2044",
			"g", "\u0067", "germandbls", "\u00DF", "grave", "\u0060", "greater", "\u003E",
			"guillemotleft", "\u00AB", "guillemotright", "\u00BB", "guilsinglleft", "\u2039", "guilsinglright", "\u203A",
			"h", "\u0068", "hungarumlaut", "\u02DD", "hyphen", "\u002D", "i", "\u0069",
			"iacute", "\u00ED", "icircumflex", "\u00EE", "idieresis", "\u00EF", "igrave", "\u00EC",
			"j", "\u006A", "k", "\u006B", "l", "\u006C", "less", "\u003C",
			"logicalnot", "\u00AC", "lslash", "\u0142", "m", "\u006D", "macron", "\u00AF",
			"mu", "\u00B5", "multiply", "\u00D7", "n", "\u006E", "nine", "\u0039",
			"ntilde", "\u00F1", "numbersign", "\u0023", "o", "\u006F", "oacute", "\u00F3",
			"ocircumflex", "\u00F4", "odieresis", "\u00F6", "oe", "\u0153", "ogonek", "\u02DB",
			"ograve", "\u00F2", "one", "\u0031", "onehalf", "\u00BD", "onequarter", "\u00BC",
			"onesuperior", "\u00B9", "ordfeminine", "\u00AA", "ordmasculine", "\u00BA", "oslash", "\u00F8",
			"otilde", "\u00F5", "p", "\u0070", "paragraph", "\u00B6", "parenleft", "\u0028",
			"parenright", "\u0029", "percent", "\u0025", "period", "\u002E", "periodcentered", "\u00B7",
			"perthousand", "\u2030", "plus", "\u002B", "plusminus", "\u00B1", "q", "\u0071",
			"question", "\u003F", "questiondown", "\u00BF", "quotedbl", "\u0022", "quotedblbase", "\u201E",
			"quotedblleft", "\u201C", "quotedblright", "\u201D", "quoteleft", "\u2018", "quoteright", "\u2019",
			"quotesinglbase", "\u201A", "quotesingle", "\u0027", "r", "\u0072", "registered", "\u00AE",
			"ring", "\u02DA", "s", "\u0073", "scaron", "\u0161", "section", "\u00A7",
			"semicolon", "\u003B", "seven", "\u0037", "six", "\u0036", "slash", "\u002F",
			"space", "\u0020", "sterling", "\u00A3", "t", "\u0074", "thorn", "\u00FE",
			"three", "\u0033", "threequarters", "\u00BE", "threesuperior", "\u00B3", "tilde", "\u02DC",
			"trademark", "\u2122", "two", "\u0032", "twosuperior", "\u00B2", "u", "\u0075",
			"uacute", "\u00FA", "ucircumflex", "\u00FB", "udieresis", "\u00FC", "ugrave", "\u00F9",
			"underscore", "\u005F", "v", "\u0076", "w", "\u0077", "x", "\u0078",
			"y", "\u0079", "yacute", "\u00FD", "ydieresis", "\u00FF", "yen", "\u00A5",
			"z", "\u007A", "zcaron", "\u017E", "zero", "\u0030"
		};
		// HTML entity names with their characters; the caller passes names of one to six
		// characters, so the few longer ones of HTML 4 are left out.
		static readonly string[] EntityNames = {
			"AElig", "\u00C6", "Aacute", "\u00C1", "Acirc", "\u00C2", "Agrave", "\u00C0",
			"Alpha", "\u0391", "Aring", "\u00C5", "Atilde", "\u00C3", "Auml", "\u00C4",
			"Beta", "\u0392", "Ccedil", "\u00C7", "Chi", "\u03A7", "Dagger", "\u2021",
			"Delta", "\u0394", "ETH", "\u00D0", "Eacute", "\u00C9", "Ecirc", "\u00CA",
			"Egrave", "\u00C8", "Eta", "\u0397", "Euml", "\u00CB", "Gamma", "\u0393",
			"Iacute", "\u00CD", "Icirc", "\u00CE", "Igrave", "\u00CC", "Iota", "\u0399",
			"Iuml", "\u00CF", "Kappa", "\u039A", "Lambda", "\u039B", "Mu", "\u039C",
			"Ntilde", "\u00D1", "Nu", "\u039D", "OElig", "\u0152", "Oacute", "\u00D3",
			"Ocirc", "\u00D4", "Ograve", "\u00D2", "Omega", "\u03A9", "Oslash", "\u00D8",
			"Otilde", "\u00D5", "Ouml", "\u00D6", "Phi", "\u03A6", "Pi", "\u03A0",
			"Prime", "\u2033", "Psi", "\u03A8", "Rho", "\u03A1", "Scaron", "\u0160",
			"Sigma", "\u03A3", "THORN", "\u00DE", "Tau", "\u03A4", "Theta", "\u0398",
			"Uacute", "\u00DA", "Ucirc", "\u00DB", "Ugrave", "\u00D9", "Uuml", "\u00DC",
			"Xi", "\u039E", "Yacute", "\u00DD", "Yuml", "\u0178", "Zeta", "\u0396",
			"aacute", "\u00E1", "acirc", "\u00E2", "acute", "\u00B4", "aelig", "\u00E6",
			"agrave", "\u00E0", "alpha", "\u03B1", "amp", "\u0026", "and", "\u2227",
			"ang", "\u2220", "apos", "\u0027", "aring", "\u00E5", "asymp", "\u2248",
			"atilde", "\u00E3", "auml", "\u00E4", "bdquo", "\u201E", "beta", "\u03B2",
			"brvbar", "\u00A6", "bull", "\u2022", "cap", "\u2229", "ccedil", "\u00E7",
			"cedil", "\u00B8", "cent", "\u00A2", "chi", "\u03C7", "circ", "\u02C6",
			"clubs", "\u2663", "cong", "\u2245", "copy", "\u00A9", "crarr", "\u21B5",
			"cup", "\u222A", "curren", "\u00A4", "dArr", "\u21D3", "dagger", "\u2020",
			"darr", "\u2193", "deg", "\u00B0", "delta", "\u03B4", "diams", "\u2666",
			"divide", "\u00F7", "eacute", "\u00E9", "ecirc", "\u00EA", "egrave", "\u00E8",
			"empty", "\u2205", "emsp", "\u2003", "ensp", "\u2002", "equiv", "\u2261",
			"eta", "\u03B7", "eth", "\u00F0", "euml", "\u00EB", "euro", "\u20AC",
			"exist", "\u2203", "fnof", "\u0192", "forall", "\u2200", "frac12", "\u00BD",
			"frac14", "\u00BC", "frac34", "\u00BE", "frasl", "\u2044", "gamma", "\u03B3",
			"ge", "\u2265", "gt", "\u003E", "hArr", "\u21D4", "harr", "\u2194",
			"hearts", "\u2665", "hellip", "\u2026", "iacute", "\u00ED", "icirc", "\u00EE",
			"iexcl", "\u00A1", "igrave", "\u00EC", "image", "\u2111", "infin", "\u221E",
			"int", "\u222B", "iota", "\u03B9", "iquest", "\u00BF", "isin", "\u2208",
			"iuml", "\u00EF", "kappa", "\u03BA", "lArr", "\u21D0", "lambda", "\u03BB",
			"lang", "\u2329", "laquo", "\u00AB", "larr", "\u2190", "lceil", "\u2308",
			"ldquo", "\u201C", "le", "\u2264", "lfloor", "\u230A", "lowast", "\u2217",
			"loz", "\u25CA", "lrm", "\u200E", "lsaquo", "\u2039", "lsquo", "\u2018",
			"lt", "\u003C", "macr", "\u00AF", "mdash", "\u2014", "micro", "\u00B5",
			"middot", "\u00B7", "minus", "\u2212", "mu", "\u03BC", "nabla", "\u2207",
			"nbsp", "\u00A0", "ndash", "\u2013", "ne", "\u2260", "ni", "\u220B",
			"not", "\u00AC", "notin", "\u2209", "nsub", "\u2284", "ntilde", "\u00F1",
			"nu", "\u03BD", "oacute", "\u00F3", "ocirc", "\u00F4", "oelig", "\u0153",
			"ograve", "\u00F2", "oline", "\u203E", "omega", "\u03C9", "oplus", "\u2295",
			"or", "\u2228", "ordf", "\u00AA", "ordm", "\u00BA", "oslash", "\u00F8",
			"otilde", "\u00F5", "otimes", "\u2297", "ouml", "\u00F6", "para", "\u00B6",
			"part", "\u2202", "permil", "\u2030", "perp", "\u22A5", "phi", "\u03C6",
			"pi", "\u03C0", "piv", "\u03D6", "plusmn", "\u00B1", "pound", "\u00A3",
			"prime", "\u2032", "prod", "\u220F", "prop", "\u221D", "psi", "\u03C8",
			"quot", "\u0022", "rArr", "\u21D2", "radic", "\u221A", "rang", "\u232A",
			"raquo", "\u00BB", "rarr", "\u2192", "rceil", "\u2309", "rdquo", "\u201D",
			"real", "\u211C", "reg", "\u00AE", "rfloor", "\u230B", "rho", "\u03C1",
			"rlm", "\u200F", "rsaquo", "\u203A", "rsquo", "\u2019", "sbquo", "\u201A",
			"scaron", "\u0161", "sdot", "\u22C5", "sect", "\u00A7", "shy", "\u00AD",
			"sigma", "\u03C3", "sigmaf", "\u03C2", "sim", "\u223C", "spades", "\u2660",
			"sub", "\u2282", "sube", "\u2286", "sum", "\u2211", "sup", "\u2283",
			"sup1", "\u00B9", "sup2", "\u00B2", "sup3", "\u00B3", "supe", "\u2287",
			"szlig", "\u00DF", "tau", "\u03C4", "there4", "\u2234", "theta", "\u03B8",
			"thinsp", "\u2009", "thorn", "\u00FE", "tilde", "\u02DC", "times", "\u00D7",
			"trade", "\u2122", "uArr", "\u21D1", "uacute", "\u00FA", "uarr", "\u2191",
			"ucirc", "\u00FB", "ugrave", "\u00F9", "uml", "\u00A8", "upsih", "\u03D2",
			"uuml", "\u00FC", "weierp", "\u2118", "xi", "\u03BE", "yacute", "\u00FD",
			"yen", "\u00A5", "yuml", "\u00FF", "zeta", "\u03B6", "zwj", "\u200D",
			"zwnj", "\u200C"
		};
		// Widths of the characters 32 to 126 in the standard fonts; the oblique faces of
		// Helvetica have the widths of the upright ones, and every Courier glyph is 600 wide.
		static readonly ushort[] HelveticaWidths = {
			278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
			556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
			1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
			667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
			333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
			556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
		};
		/// <summary>
		/// Same order as HelveticaWidths, where the index is the character minus 32. For example
		/// 'A' (index 33) is 722 wide here against 667 in the regular face.
		/// </summary>
		static readonly ushort[] HelveticaBoldWidths = {
			278, 333, 474, 556, 556, 889, 722, 238, 333, 333, 389, 584, 278, 333, 278, 278,
			556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 333, 333, 584, 584, 584, 611,
			975, 722, 722, 722, 722, 667, 611, 778, 722, 278, 556, 722, 611, 833, 722, 778,
			667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 333, 278, 333, 584, 556,
			333, 556, 611, 556, 611, 556, 333, 611, 611, 278, 278, 556, 278, 889, 611, 611,
			611, 611, 389, 556, 333, 611, 556, 778, 556, 556, 500, 389, 280, 389, 584
		};
		/// <summary>
		/// Index is the character minus 32: 'a' (97, index 65) is 444 wide. FontInfo picks this
		/// table for Times names with neither bold nor italic words.
		/// </summary>
		static readonly ushort[] TimesRomanWidths = {
			250, 333, 408, 500, 500, 833, 778, 180, 333, 333, 500, 564, 250, 333, 250, 278,
			500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 278, 278, 564, 564, 564, 444,
			921, 722, 667, 667, 722, 611, 556, 722, 722, 333, 389, 722, 611, 889, 722, 722,
			556, 722, 667, 556, 611, 722, 722, 944, 722, 722, 611, 333, 278, 333, 469, 500,
			333, 444, 500, 444, 500, 444, 333, 500, 500, 278, 278, 500, 278, 778, 500, 500,
			500, 500, 333, 389, 278, 500, 500, 722, 500, 500, 444, 480, 200, 480, 541
		};
		/// <summary>
		/// Chosen when the lowered name holds bold, black, heavy or demi and neither italic nor
		/// oblique.
		/// </summary>
		static readonly ushort[] TimesBoldWidths = {
			250, 333, 555, 500, 500, 1000, 833, 278, 333, 333, 500, 570, 250, 333, 250, 278,
			500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 570, 570, 570, 500,
			930, 722, 667, 722, 722, 667, 611, 778, 778, 389, 500, 778, 667, 944, 722, 778,
			611, 778, 722, 556, 667, 722, 722, 1000, 722, 722, 667, 333, 278, 333, 581, 500,
			333, 500, 556, 444, 556, 444, 333, 500, 556, 278, 333, 556, 278, 833, 556, 500,
			556, 556, 444, 389, 333, 556, 500, 722, 500, 500, 444, 394, 220, 394, 520
		};
		/// <summary>
		/// Chosen for italic or oblique Times names with no bold word.
		/// </summary>
		static readonly ushort[] TimesItalicWidths = {
			250, 333, 420, 500, 500, 833, 778, 214, 333, 333, 500, 675, 250, 333, 250, 278,
			500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 675, 675, 675, 500,
			920, 611, 611, 667, 722, 611, 611, 722, 722, 333, 444, 667, 556, 833, 667, 722,
			611, 722, 611, 500, 556, 722, 611, 833, 611, 556, 556, 389, 278, 389, 422, 500,
			333, 500, 500, 444, 500, 444, 278, 500, 500, 278, 278, 444, 278, 722, 500, 500,
			500, 500, 389, 389, 278, 500, 444, 667, 444, 444, 389, 400, 275, 400, 541
		};
		/// <summary>
		/// Chosen when both a bold word and italic or oblique are present.
		/// </summary>
		static readonly ushort[] TimesBoldItalicWidths = {
			250, 389, 555, 500, 500, 833, 778, 278, 333, 333, 500, 570, 250, 333, 250, 278,
			500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 570, 570, 570, 500,
			832, 667, 667, 667, 722, 667, 667, 722, 778, 389, 500, 667, 611, 889, 722, 722,
			611, 722, 667, 556, 611, 722, 667, 889, 667, 611, 611, 333, 278, 333, 570, 500,
			333, 500, 500, 444, 500, 444, 333, 500, 556, 278, 278, 500, 278, 778, 556, 500,
			500, 500, 389, 389, 278, 556, 444, 667, 500, 444, 389, 348, 220, 348, 570
		};
		// Windows code page 1252, bytes 0x80 to 0x9F; all other bytes are the character of the
		// same number.
		static readonly string WinHigh =
			"\u20AC\u0081\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u008D\u017D\u008F" +
			"\u0090\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u009D\u017E\u0178";
		#endregion

		/// <summary>
		/// Glyph name to character, stored as a boxed char and filled from GlyphNames; MakeEncoding
		/// and GlyphChar read it.
		/// </summary>
		private static Hashtable s_Glyphs;
		/// <summary>
		/// Encoding name, with its leading slash, to a 256-entry character array indexed by code,
		/// with '\0' where a code has no character.
		/// </summary>
		private static Hashtable s_Encodings;
		/// <summary>
		/// All 256 codes are '\0': this is the starting encoding of symbol and dingbat fonts.
		/// </summary>
		private static char[] s_NoEncoding;
		/// <summary>
		/// 95 widths of 600, one for each character from 32 to 126.
		/// </summary>
		private static ushort[] s_CourierWidths;
		/// <summary>
		/// Byte to character under code page 1252; together with s_WinBytes it makes GetString and
		/// GetBytes exact inverses.
		/// </summary>
		private static char[] s_WinChars;
		/// <summary>
		/// Character to byte for only the 32 characters of bytes 0x80 to 0x9F; every other byte
		/// equals its character's number and needs no table.
		/// </summary>
		private static Hashtable s_WinBytes;
		/// <summary>
		/// HTML entity name to character, with case-sensitive keys, filled from EntityNames.
		/// </summary>
		private static Hashtable s_Entities;

		/// <summary>
		/// Runs once, before the first use of the class; the static field initializers above run
		/// before this body, so all tables are already filled.
		/// </summary>
		static StandardFonts()
		{
			int i;
			s_Glyphs = new Hashtable();
			// GlyphNames holds pairs: a name at each even index and a one-character string after
			// it, whose first character is stored.
			for (i = 0; i < GlyphNames.Length; i += 2)
			{
				// Hashtable.Add throws on a repeated key, so each name may appear only once in
				// GlyphNames, and the same holds for EntityNames below.
				s_Glyphs.Add(GlyphNames[i], GlyphNames[i + 1][0]);
			}
			s_Encodings = new Hashtable();
			// MakeEncoding reads s_Glyphs, so these three lines must stay after the loop that
			// fills it.
			s_Encodings.Add("/StandardEncoding", MakeEncoding(StandardNames));
			s_Encodings.Add("/WinAnsiEncoding", MakeEncoding(WinAnsiNames));
			s_Encodings.Add("/MacRomanEncoding", MakeEncoding(MacRomanNames));
			// A new char array is zeroed, so every code here is '\0'.
			s_NoEncoding = new char[256];
			// 95 entries, one for each character from 32 to 126, matching the length of the other
			// width tables.
			s_CourierWidths = new ushort[95];
			for (i = 0; i < s_CourierWidths.Length; i++)
			{
				s_CourierWidths[i] = 600;
			}
			s_WinChars = new char[256];
			s_WinBytes = new Hashtable();
			for (i = 0; i < 256; i++)
			{
				if (i >= 0x80 && i < 0xA0)
				{
					s_WinChars[i] = WinHigh[i - 0x80];
					// Only these 32 characters get a reverse entry; GetBytes handles all other
					// characters by their number.
					s_WinBytes.Add(s_WinChars[i], (byte)i);
				}
				else
				{
					s_WinChars[i] = (char)i;
				}
			}
			s_Entities = new Hashtable();
			for (i = 0; i < EntityNames.Length; i += 2)
			{
				s_Entities.Add(EntityNames[i], EntityNames[i + 1][0]);
			}
		}

		/// <summary>
		/// Turns a 224-name table into a 256-character encoding: entry i lands at code i + 32,
		/// while codes 0 to 31 and null entries stay '\0'. Each name is unboxed from s_Glyphs, so
		/// s_Glyphs must be filled before this runs.
		/// </summary>
		private static char[] MakeEncoding(string[] names)
		{
			char[] e = new char[256];
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i] != null)
				{
					e[i + 32] = (char)s_Glyphs[names[i]];
				}
			}
			return e;
		}

		/// <summary>
		/// The character of a glyph name: a name of the standard encodings, a ligature, or
		/// uniXXXX / uXXXX; a suffix after '.' (as in "a.sc") is left out. '\0' for others.
		/// </summary>
		private static char GlyphChar(string name)
		{
			// Only a dot after the first character counts. A name that starts with '.' is kept
			// whole; it is neither in s_Glyphs nor a uni or u form, so it gives '\0'.
			int dot = name.IndexOf('.');
			if (dot > 0)
			{
				name = name.Substring(0, dot);
			}
			// Known names are tried before the numeric forms, so names such as "uacute" that begin
			// with 'u' are never read as hex.
			object c = s_Glyphs[name];
			if (c != null)
			{
				return (char)c;
			}
			int v;
			// Only the four hex digits after "uni" are read, so "uni00E9" and the longer
			// "uni00E90301" both give 'é'. Four digits cannot exceed 0xFFFF.
			if (name.Length >= 7 && name.StartsWith("uni") && int.TryParse(name.Substring(3, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v))
			{
				return (char)v;
			}
			// This form takes four to six hex digits: "u00E9" gives 'é', while "u1F600" is above
			// 0xFFFF, does not fit one char and falls through to '\0'.
			if (name.Length >= 5 && name.Length <= 7 && name[0] == 'u' && int.TryParse(name.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v) && v <= 0xFFFF)
			{
				return (char)v;
			}
			return '\0';
		}

		/// <summary>
		/// The characters of a named encoding ("/WinAnsiEncoding", "/MacRomanEncoding",
		/// "/StandardEncoding"), shared; null for a name not known.
		/// </summary>
		internal static char[] PredefinedEncoding(string name)
		{
			// Accepts the name with or without its slash and surrounding white space: "
			// WinAnsiEncoding " becomes "/WinAnsiEncoding".
			name = name.Trim();
			if (!name.StartsWith("/"))
			{
				name = "/" + name;
			}
			// The lookup is case-sensitive. The array returned is the one stored in s_Encodings,
			// so a write to it changes that encoding for every later caller.
			return (char[])s_Encodings[name];
		}

		/// <summary>
		/// Symbol and dingbat fonts have glyphs that are no text: their codes stand for no
		/// character unless /Differences or a ToUnicode map names them.
		/// </summary>
		private static char[] BaseEncoding(string baseFont)
		{
			// The name is lowered first, so "ZapfDingbats" matches "dingbat"; a null name goes on
			// to StandardEncoding.
			string f = (baseFont == null) ? "" : baseFont.ToLower(CultureInfo.InvariantCulture);
			if (f.IndexOf("symbol") >= 0 || f.IndexOf("dingbat") >= 0 || f.IndexOf("wingding") >= 0)
			{
				return s_NoEncoding;
			}
			// Every font whose name does not match above starts from the same StandardEncoding
			// array.
			return (char[])s_Encodings["/StandardEncoding"];
		}

		/// <summary>
		/// A font with its own /Widths: widths[i] is the width of code firstChar + i (of the
		/// character itself with unencodedWidths), missingWidth that of any other. Its encoding
		/// is StandardEncoding until the font's /Encoding changes it.
		/// </summary>
		public FontInfo FontInfo(string name, string baseFont, short firstChar, short lastChar, bool unencodedWidths, int missingWidth, ushort[] widths)
		{
			// The base font name only picks the starting encoding here; the widths array, range
			// and missing width are passed on as the caller gives them.
			return new FontInfo(BaseEncoding(baseFont), unencodedWidths, firstChar, lastChar, widths, missingWidth);
		}

		/// <summary>
		/// A font without /Widths, given by its base font name: the widths of the standard
		/// font of its family (Courier, Times, else Helvetica; a subset prefix "ABCDEF+" and
		/// names such as Arial,Bold or TimesNewRoman are taken as the PDF standard allows).
		/// Characters beyond 126 are as wide as their base letter, or as 'n'.
		/// </summary>
		public FontInfo FontInfo(string name, string baseFont)
		{
			// IndexOf returns -1 when there is no '+', so Substring(0) keeps the whole name;
			// "ABCDEF+Arial,Bold" becomes "arial,bold".
			string f = baseFont.Substring(baseFont.IndexOf('+') + 1).ToLower(CultureInfo.InvariantCulture);
			// Matching is by substring of the lowered name, so "Arial,Bold",
			// "Helvetica-BoldOblique" and "DemiBold" all count as bold.
			bool bold = f.IndexOf("bold") >= 0 || f.IndexOf("black") >= 0 || f.IndexOf("heavy") >= 0 || f.IndexOf("demi") >= 0;
			bool italic = f.IndexOf("italic") >= 0 || f.IndexOf("oblique") >= 0;
			ushort[] widths;
			// Courier is tested first, then Times, and Helvetica takes everything else.
			// "CourierNew" and "DejaVuSansMono" get 600 for every glyph, and bold or italic make
			// no difference for them.
			if (f.IndexOf("courier") >= 0 || f.IndexOf("mono") >= 0)
			{
				widths = s_CourierWidths;
			}
			else if (f.IndexOf("times") >= 0 || f.IndexOf("roman") >= 0 || (f.IndexOf("serif") >= 0 && f.IndexOf("sans") < 0))
			{
				// Reached for names holding times, roman, or serif without sans:
				// "TimesNewRoman,BoldItalic" gets TimesBoldItalicWidths, while
				// "MicrosoftSansSerif" holds sans and goes to Helvetica.
				if (bold)
				{
					widths = italic ? TimesBoldItalicWidths : TimesBoldWidths;
				}
				else
				{
					widths = italic ? TimesItalicWidths : TimesRomanWidths;
				}
			}
			else
			{
				// The oblique faces share the upright Helvetica widths, so only bold changes the
				// table.
				widths = bold ? HelveticaBoldWidths : HelveticaWidths;
			}
			// The table covers characters 32 to 126 and unencodedWidths is true, so it is indexed
			// by character. The missing width is that of 'n' (index 78): 556 for Helvetica, 600
			// for Courier, 500 for Times Roman.
			return new FontInfo(BaseEncoding(baseFont), true, 32, 126, widths, widths['n' - 32]);
		}

		/// <summary>
		/// Applies an encoding's /Differences array, e.g. "[ 39 /quoteright 96 /quoteleft ]":
		/// each number is the code of the glyph name after it, and each further name takes the
		/// next code.
		/// </summary>
		public void SetEncoding(FontInfo font, string differences)
		{
			// A glyph name ends at white space, '/' or any PDF delimiter, so "/a/b" holds two
			// names.
			string delimiters = "/[]<>(){}% \t\r\n\f\0";
			// Code starts at 0, so a name that comes before any number goes to code 0.
			int code = 0;
			int i = 0;
			// InitEncoding runs once, before any code is set, even when differences is empty.
			font.InitEncoding();
			while (i < differences.Length)
			{
				char c = differences[i];
				// j marks the end of the current token. A character that is neither a digit nor
				// '/' (such as '[', ']', a space or '-') is skipped alone, so "-5" reads as 5.
				int j = i + 1;
				if (Char.IsDigit(c))
				{
					while (j < differences.Length && Char.IsDigit(differences[j]))
					{
						j++;
					}
					// A run of digits too long for an int fails to parse and sets code to -1, so
					// the name right after it is skipped.
					if (!int.TryParse(differences.Substring(i, j - i), NumberStyles.None, CultureInfo.InvariantCulture, out code))
					{
						code = -1;
					}
				}
				else if (c == '/')
				{
					while (j < differences.Length && delimiters.IndexOf(differences[j]) < 0)
					{
						j++;
					}
					if (code >= 0 && code < 256)
					{
						font.SetEncoding(GlyphChar(differences.Substring(i + 1, j - i - 1)), (uint)code);
					}
					code++;
				}
				i = j;
			}
		}

		/// <summary>
		/// The character of a byte of a PDF string in WinAnsiEncoding (code page 1252).
		/// </summary>
		public static char GetWinChar(byte b)
		{
			return s_WinChars[b];
		}

		/// <summary>
		/// One character for each byte.
		/// </summary>
		public static string GetString(byte[] bytes, int index, int count)
		{
			// Reads bytes[index] through bytes[index + count - 1], and a count of 0 gives an empty
			// string. GetBytes maps each of these 256 characters back to the same byte.
			char[] chars = new char[count];
			for (int i = 0; i < count; i++)
			{
				chars[i] = s_WinChars[bytes[index + i]];
			}
			return new string(chars);
		}

		/// <summary>
		/// One byte for each character; a character code page 1252 lacks becomes '?'.
		/// </summary>
		public static byte[] GetBytes(string s)
		{
			byte[] bytes = new byte[s.Length];
			// The array is as long as s, so every character is written.
			GetBytes(s, 0, s.Length, bytes, 0);
			return bytes;
		}

		/// <summary>
		/// Writes the bytes of charCount characters of s from charIndex, as far as bytes has
		/// room from byteIndex, and gives the number written (which is also the number of
		/// characters done).
		/// </summary>
		public static int GetBytes(string s, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			// n is how many characters fit: with charCount 10 but room for only 4 bytes from
			// byteIndex, 4 are written and 4 are returned. A byteIndex past the end makes n
			// negative, so the loop does nothing and 0 is returned.
			int n = Math.Min(charCount, bytes.Length - byteIndex);
			for (int i = 0; i < n; i++)
			{
				char c = s[charIndex + i];
				// Characters below 0x80 and from 0xA0 to 0xFF become the byte of the same number;
				// only characters in other ranges are looked up in s_WinBytes.
				if (c < 0x80 || (c >= 0xA0 && c <= 0xFF))
				{
					bytes[byteIndex + i] = (byte)c;
				}
				else
				{
					object b = s_WinBytes[c];
					bytes[byteIndex + i] = (b == null) ? (byte)'?' : (byte)b;
				}
			}
			return (n < 0) ? 0 : n;
		}

		/// <summary>
		/// The character of an HTML entity as "&amp;amp;", "&amp;#233;" or "&amp;#xE9;" (the
		/// ampersand and semicolon may be left out); numbers 128 to 159 are read as code page
		/// 1252, as browsers do. '\0' when the entity is not known.
		/// </summary>
		public static char GetCharacterEntity(string entity)
		{
			// An ampersand at the start and a semicolon at the end are each dropped if present, so
			// "&amp;", "amp;" and "amp" look up the same name.
			string name = entity;
			if (name.StartsWith("&"))
			{
				name = name.Substring(1);
			}
			if (name.EndsWith(";"))
			{
				name = name.Substring(0, name.Length - 1);
			}
			// A lone "#" is not read as a number; it falls through to the name lookup, where it is
			// not found.
			if (name.Length > 1 && name[0] == '#')
			{
				int v;
				bool ok;
				if (name[1] == 'x' || name[1] == 'X')
				{
					// "#xE9" gives 0xE9, while "#x" alone leaves an empty string that fails to
					// parse.
					ok = int.TryParse(name.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v);
				}
				else
				{
					// NumberStyles.None accepts decimal digits only, with no sign or spaces, so
					// "#-5" fails.
					ok = int.TryParse(name.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out v);
				}
				// Zero, values above 0xFFFF and surrogate halves cannot stand as one char and give
				// '\0'. An eight-digit hex value such as FFFFFFFF parses as -1 and is refused by
				// the v <= 0 test.
				if (!ok || v <= 0 || v > 0xFFFF || (v >= 0xD800 && v <= 0xDFFF))
				{
					return '\0';
				}
				if (v >= 0x80 && v < 0xA0)
				{
					return s_WinChars[v];
				}
				return (char)v;
			}
			// The name is first looked up as given, because case tells entities apart: "Eacute"
			// gives 'É' and "eacute" gives 'é'.
			object c = s_Entities[name];
			if (c == null)
			{
				// Only when that fails is the lowered name tried, so "AMP" gives '&' and "EACUTE"
				// gives 'é'.
				c = s_Entities[name.ToLower(CultureInfo.InvariantCulture)];
			}
			return (c == null) ? '\0' : (char)c;
		}
	}
}
