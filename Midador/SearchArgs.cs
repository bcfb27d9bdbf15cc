using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Evbedex;


namespace Midador
{
	public class 
	SearchArgs	{
		/// <summary>
		/// class handles different search modes and the parsing of queries
		/// </summary>
		private enum parseState
		{
			Empty,
			Word,
			Not,
			Or,
			OptOr,
			Meta
		}
		
		private static Regex regQueryLexer = new Regex("(\"[^\"]*\"|[^ \\t\\f\\r\\n]+[ \\t\\f\\r\\n]+)");

		private SearchMode	mode;
		private string		simpleQuery;
		private string		advancedAll;
		private string		advancedAny;
		private string		advancedModified;
		private string		advancedPhrase;
		private string		advancedWithout;
		private string		advancedFilename;
		private string		advancedFilenameMode;
		private string		advancedItems;
		private int			searchStart;
		private int			searchEnd;
		private bool		requiresAdvanced;

		public SearchArgs()
		{
			mode = SearchMode.Simple;
			simpleQuery		= "";
			advancedAll		= "";
			advancedAny		= "";
			advancedModified	= "";
			advancedPhrase	= "";
			advancedWithout	= "";
			advancedFilename	= "";
			advancedFilenameMode = "";
			advancedItems 		= "";
			searchStart	= 1;
			searchEnd		= 1;
			requiresAdvanced = false;
		}
		public SearchArgs(SearchArgs copy)
		{
			mode				= copy.Mode;
			simpleQuery		= copy.simpleQuery;
			advancedAll		= copy.advancedAll;
			advancedAny		= copy.advancedAny;
			advancedModified	= copy.advancedModified;
			advancedPhrase	= copy.advancedPhrase;
			advancedWithout	= copy.advancedWithout;
			advancedFilename	= copy.advancedFilename;
			advancedFilenameMode = copy.advancedFilenameMode;
			advancedItems		= copy.advancedItems;
			searchStart		= copy.searchStart;
			searchEnd			= copy.searchEnd;
		}

		public SearchMode Mode
		{
			get
			{
				return mode;
			}
		}

		public bool RequiresAdvanced
		{
			get
			{
				return requiresAdvanced;
			}
		}

		/// <summary>
		/// returns search equivalent to advanced query
		/// </summary>
		public string SimpleQuery
		{
			get
			{
				if(Mode == SearchMode.Advanced)
				{
					SearchArgs temp = new SearchArgs(this);
					temp.ConstructSimpleQuery();
					return temp.simpleQuery;
				}
				return simpleQuery;
			}
			set
			{
				simpleQuery = value;
				mode = SearchMode.Simple;
			}
		}

		public string SimpleQueryNoParse
		{
			get
			{
				return simpleQuery;
			}
		}

		public string AdvancedAll
		{
			get
			{
				return advancedAll;
			}
			set
			{
				advancedAll = value;
				mode = SearchMode.Advanced;
			}
		}

		public string AdvancedAny
		{
			get
			{
				return advancedAny;
			}
			set
			{
				advancedAny = value;
				mode = SearchMode.Advanced;
			}
		}

		public string AdvancedModified
		{
			get
			{
				return advancedModified;
			}
			set
			{
				advancedModified = value;
				mode = SearchMode.Advanced;
			}
		}
		
		public string AdvancedPhrase
		{
			get
			{
				return advancedPhrase;
			}
			set
			{
				advancedPhrase = value;
				mode = SearchMode.Advanced;
			}
		}

		public string AdvancedWithout
		{
			get
			{
				return advancedWithout;
			}
			set
			{
				advancedWithout = value;
				mode = SearchMode.Advanced;
			}
		}
		
		public string AdvancedFilename
		{
			get
			{
				return advancedFilename;
			}
			set
			{
				advancedFilename = value;
				mode = SearchMode.Advanced;
			}
		}

		public string AdvancedFilenameMode
		{
			get
			{
				return advancedFilenameMode;
			}
			set
			{
				advancedFilenameMode = value;
				mode = SearchMode.Advanced;
			}
		}

		public string AdvancedItems
		{
			get
			{
				return advancedItems;
			}
			set
			{
				advancedItems = value;
				mode = SearchMode.Advanced;
			}
		}

		public int SearchStart
		{
			get
			{
				return searchStart;
			}
			set
			{
				searchStart = value;
			}
		}
		public int SearchEnd
		{
			get
			{
				return searchEnd;
			}
			set
			{
				searchEnd = value;
			}
		}

		public string AdvancedQuery
		{
			get
			{
				if(mode == SearchMode.Simple)
				{

					SearchArgs temp = new SearchArgs(this);
					temp.ParseSimpleQuery(simpleQuery);

					return temp.AdvancedQuery;
				}
				else
				{
					return "all=" + AdvancedAll +
						"&phrase=" + AdvancedPhrase +
						"&any=" + AdvancedAny +
						"&none=" + AdvancedWithout +
						"&items=" + AdvancedItems + 
						"&date=" + AdvancedModified +
						"&name=" + AdvancedFilename +
						"&fm=" + AdvancedFilenameMode;
				}
			}
		}

		public bool ConstructSimpleQuery()
		{
			string[] items;
			string query = "", mods;

			// was that rude? Should I say "go ahead, make my query"?
			mode = SearchMode.Simple;

			// construct ALL
			// split into items
			items = Regex.Split(AdvancedAll.Trim(), @"\s");
			foreach (string s in items)
			{
				if(s != "")
				{
					query += s + " ";
				}
			}
			// construct phrase
			string phrase = AdvancedPhrase.Trim();

			if (phrase != "")
			{

				if (phrase[0] == '"')
					query += phrase + " ";
				else
					query += @"""" + phrase + @""" ";

			}
			// construct any
			mods = "";
			items = Regex.Split(AdvancedAny.Trim(), @"\s");
			foreach (string s in items)
			{
				if(s != "")
				{
					query += mods + s + " ";
					mods = "OR ";
				}
			}


			// construct without
			items = Regex.Split(AdvancedWithout.Trim(), @"\s");
			foreach (string s in items)
			{
				if(s != "")
				{
					query += "-" + s + " ";
				}
			}

			// construct Items
			items = Regex.Split(AdvancedItems.Trim(), @"\s");
			foreach (string s in items)
			{
				if(s != "")
				{
					query += "#" + s + " ";
				}
			}

			SimpleQuery = query.Trim();
			AdvancedFilename = "";
			AdvancedFilenameMode = "";

			return true;
		}

		public bool ParseSimpleQuery(string Search)
		{
			// Splits search queries into sub-words and puts them in the appropriate fields,
			// which is what everything downstream expects

			// split our query into words and operators
			string[] words = regQueryLexer.Split(Regex.Replace(Search + " ~!~!~!", "(^|\\s)-", "$1 - "));

			// set up strings separately for highlight filtering
			string _tquery = "";
			// here we parse the entire query into the proper fields
			// set up the initial stuff too
			parseState state = parseState.Empty;

			// where we spit back the parsed query
			simpleQuery = Search;

			AdvancedAll = "";
			AdvancedAny = "";
			AdvancedFilename = "";
			AdvancedFilenameMode = "";
			AdvancedModified = "";
			AdvancedPhrase = "";
			AdvancedWithout = "";
			AdvancedItems = "";

			// w stands for word, and represents what we're working on
			string w;

			// holds the previous word temporarily until we know what to do with it
			string p;

			// whether or not it possible to use the ordinary ALL/ANY boxes to represent search
			bool unadvanced = false;

			// how many words have we parsed so far
			int worditem = 0;

			// how many ORs we have so far
			int orcount = 0;

			
			// ok, go through the list of words in the search string
			p = "";	// first word
			unadvanced = false;
			worditem = 0;
			orcount = 0;
			
			foreach(string s in words)
			{
				// remove leading/trailing spaces
				w = s.Trim();
				// remove tabs and multiple spaces within
				w = Regex.Replace(w, @"[ \t\f\r\n]+", " ");
				w = Regex.Replace(w, @"^ ", "");
				w = Regex.Replace(w, @" $", "");
				w = Regex.Replace(w, "\" ", @"""");
				w = Regex.Replace(w, " \"", @"""");
				
				if (w != "")
				{
					
					worditem++;
					// ok, we have a word ; switch off the parser state
					switch (state)
					{
						case parseState.Empty:
							// we were basically starting with a clean slate
							// this word could be anything
							switch (w)
							{
								case "-":
									_tquery += @"- ";
									state = parseState.Not;
									break;
								case @"OR":
									if (worditem == 1)
									{
										unadvanced = true;
										state = parseState.Empty;
									}
									else
									{
										_tquery += @"OR ";
										state = parseState.Or;
									}
									break;
								case @"~!~!~!":
									// end
									state = parseState.Empty;
									break;
								default:
									if (w.Substring(w.Length - 1) == ":")
									{
										state = parseState.Meta;
									}
									else
									{
										state = parseState.Word;
									}
									p = w;
									break;
							}
							break;
						case parseState.Word:

							switch (w)
							{
								case "-":
									// last was a hit, this is new
									_tquery += p + " " + w + " ";
									if (p[0] == '"')
									{
										AdvancedPhrase = AdvancedPhrase + p + " ";
									}
									else
									{
										if(p[0] == Constants.ITEM_TYPE_CHAR)
										{
											AdvancedItems = AdvancedItems + p.Substring(1) + " ";
										}
										else
										{
											AdvancedAll = AdvancedAll + p + " ";
										}
									}
									p = "";
									state = parseState.Not;
									break;
								case @"OR":
									if (orcount >= 1)
									{
										unadvanced = true;
										_tquery += p + " ";
										if (p[0] == '"')
										{
											AdvancedPhrase = AdvancedPhrase + p + " ";
										}
										else
										{
											if(p[0] == Constants.ITEM_TYPE_CHAR)
											{
												AdvancedItems = AdvancedItems + p.Substring(1) + " ";
											}
											else
											{
												AdvancedAll = AdvancedAll + p + " ";
											}
										}
										p = "";
										state = parseState.Empty;
									}
									else
									{
										_tquery  += p + " " + w + " ";
										AdvancedAny = AdvancedAny + p + " ";
										p = "";
										orcount++;
										state = parseState.Or;
									}
									break;
								case @"~!~!~!":
									// HIT
									_tquery  += p + " ";
									if (p[0] == '"')
									{
										AdvancedPhrase = AdvancedPhrase + p + " ";
									}
									else
									{
										if(p[0] == Constants.ITEM_TYPE_CHAR)
										{
											AdvancedItems = AdvancedItems + p.Substring(1) + " ";
										}
										else
										{
											AdvancedAll = AdvancedAll + p + " ";
										}
									}
									p = "";
									state = parseState.Empty;
									break;

								default:
									_tquery += p + " ";
									if (p[0] == '"')
									{
										AdvancedPhrase = AdvancedPhrase + p + " ";
										state = parseState.Word;
									}
									else
									{
										if(p[0] == Constants.ITEM_TYPE_CHAR)
										{
											AdvancedItems = AdvancedItems + p.Substring(1) + " ";
										}
										else
										{
											AdvancedAll = AdvancedAll + p + " ";
										}
										state = parseState.Word;
									}
									if (w.Substring(w.Length - 1) == ":")
									{
										state = parseState.Meta;
									}
									p = w;
									break;
							}
							break;

						case parseState.Not:
							// after a -
							// must not be any keywords, only hits and OR
							switch (w)
							{
								case "-":
									unadvanced = true;
									state = parseState.Not;
									break;
								case "OR":
									unadvanced = true;
									state = parseState.Not;
									break;
								case "~!~!~!":
									// END
									unadvanced = true;
									state = parseState.Empty;
									break;
								default:
									_tquery += w + " ";
									AdvancedWithout = AdvancedWithout + w + " ";
									p = "";
									state = parseState.Empty;
									break;
							}
							break;
						case parseState.Or:
							// after ORs
							switch (w)
							{
								case "-":
									unadvanced = true;
									state = parseState.Or;
									break;
								case "OR":
									unadvanced = true;
									state = parseState.Or;
									break;
								case "~!~!~!":
									// What are you doing END ???
									unadvanced = true;
									state = parseState.OptOr;
									break;
								default:
									_tquery += w + " ";
									AdvancedAny = AdvancedAny + w + " ";
									p = "";
									state = parseState.OptOr;
									break;
							}
							break;
						case parseState.OptOr:
							// This state supports the all required mode.
							// You are in this state whenever you hit a word after an OR (or a series of ORS)
							// which is the end of the ANY
							switch (w)
							{
								case "-":
									_tquery += "- ";
									state = parseState.Not;
									break;
								case "OR":
									_tquery += "OR ";
									state = parseState.Or;
									break;
								case "~!~!~!":
									state = parseState.Empty;
									break;
								default:
									p = w;
									state = parseState.Word;
									break;
							}
							break;
						case parseState.Meta:
							// we've seen a : 
							switch (w)
							{
								case "-":
									unadvanced = true;
									state = parseState.Meta;
									break;
								case @"OR":
									unadvanced = true;
									state = parseState.Meta;
									break;
								case @"~!~!~!":
									unadvanced = false;
									state = parseState.Empty;
									break;
								default:
									if (w[0] == '"')
									{
										_tquery += "\"" + p + w.Substring(1) + " ";
										AdvancedPhrase = AdvancedPhrase + @"""" + p + w.Substring(1) + " ";
									}
									else
									{
										_tquery += p + w + " ";
										AdvancedAny = AdvancedAny + p + w + " ";
									}
									p = "";
									state = parseState.Empty;
									break;
							}
							break;
						default:
							break;
					}
				}
			}

			// remove multiple spaces
			_tquery = Regex.Replace(_tquery, " +", " ");
			// trim
			_tquery = Regex.Replace(_tquery, @"^ ", "");
			// trim
			_tquery = Regex.Replace(_tquery, @" $", "");
			simpleQuery = _tquery;

			return unadvanced;
		}

		public bool ParseAdvancedQuery(string Search)
		{
			// safest way to decode escapes, returns true on error
			bool unadvanced = true;
			requiresAdvanced = false;
			try
			{
				string[] items = Regex.Split(Search, "&");

				foreach (string item in items)
				{
					string[] vars = Regex.Split(item, "=");

					vars[1] = Regex.Replace(vars[1], @"\+", " ");
					vars[1] = Regex.Replace(vars[1], @" +", " ");
					if (vars[0] == "all")
						AdvancedAll = vars[1];
					else if (vars[0] == "phrase")
						AdvancedPhrase = vars[1];
					else if (vars[0] == "any")
						AdvancedAny = vars[1];
					else if (vars[0] == "none")
						AdvancedWithout = vars[1];
					else if (vars[0] == "items")
						AdvancedItems = vars[1];
					else if (vars[0] == "date")
					{
						if (vars[1].Length > 0)
						{
							unadvanced = false;
							requiresAdvanced = true;
						}
						AdvancedModified = vars[1].Replace("%2F", "/");
					}
					else if (vars[0] == "name")
					{
						if (vars[1].Length > 0)
						{
							unadvanced = false;
							requiresAdvanced = true;
						}
						AdvancedFilename = vars[1];
					}
					else if (vars[0] == "fm")
					{
						AdvancedFilenameMode = vars[1];
					}
					else
						return true;
				}
				if (unadvanced == true)
				{
					ConstructSimpleQuery();
				}
			}
			catch
			{
				return true;
			}
			return false;
			
		}
	}

}
