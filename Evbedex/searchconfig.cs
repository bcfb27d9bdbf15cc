using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Evbedex
{
	public class SearchConfig
	{
		private string configPath;

		// the keys in this table are the synonyms, e.g. _car_
		// the values are ArrayLists of lists of synonyms, e.g. [car, auto, automobile]
		private Hashtable synonymWords;

		// the keys in this table are the individual words in all phrases
		// the values are Arraylist of phrase templates containing the key
		private Hashtable phraseWords;

		// the keys in this table are the individual words in all phrases
		// the values are Arraylist of phrase template regular expressions
		private Hashtable phraseRegs;

		// the keys in this table are the phrase templates, e.g. [pet * need]
		// the values are ArrayLists of expanded phrase templates, e.g. [pet care need]
		private Hashtable synonymPhrases;

		// the keys in this table are all words in the phrase end words list
		private Hashtable phraseEndWords;

		// config file reader
		private StreamReader reader;

		// last line read from config file
		private string currentLine;

		// statements in the config file
		private ArrayList statements;

		/// <summary>
		/// Reads the file "config" from the executable's folder. If it is missing, every table
		/// stays empty and lookups fall back to returning the input unchanged.
		/// </summary>
		public SearchConfig()
		{
			configPath = Regex.Replace(System.Windows.Forms.Application.ExecutablePath, @"[\\/][^\\/]+$", "") + "\\config";

			synonymWords = new Hashtable();
			phraseWords = new Hashtable();
			phraseRegs = new Hashtable();
			synonymPhrases = new Hashtable();
			phraseEndWords = new Hashtable();
			statements = new ArrayList();

			ProcessConfigFile();
		}

		private void ProcessConfigFile()
		{
			try {reader = new StreamReader(configPath);}
			catch {return;}

			// Each section handler reads on until it reaches the next line starting with '[' and
			// leaves that line in currentLine. That is why the loop reads a line itself only in
			// the reject branch.
			currentLine = ReadLine();
			while (currentLine != null)
			{
				if (currentLine == "[synonyms]")
				{
					Accept(currentLine);
					ProcessSynonyms();
				}
				else if (currentLine == "[phrases]")
				{
					Accept(currentLine);
					ProcessPhrases();
				}
				else if (currentLine == "[phrase_end_words]")
				{
					Accept(currentLine);
					ProcessPhraseEndWords();
				}
				else
				{
					Reject(currentLine);
					currentLine = ReadLine();
				}
			}

			reader.Close();
		}

		// just add the line to the list of statements
		private void Accept(string s)
		{
			statements.Add(s);
		}

		// add the line to the list of statements, but prefix it with ERROR
		private void Reject(string s)
		{
			statements.Add("ERROR " + s);
		}

		// get the next line which is not blank - also eat comments
		private string ReadLine()
		{
			string s = "";
			while ((s = reader.ReadLine()) != null)
			{
				// Everything from "//" to the end of the line is treated as a comment. This
				// includes "//" inside a value.
				s = Regex.Replace(s, @"//.*$", "");
				s = s.Trim();
				if (s.Length > 0)
				{
					return s;
				}
			}

			// Returns null only at end of file. Blank lines and comment-only lines are skipped.
			return s;
		}

		private void ProcessSynonyms()
		{
			string[] words;
			ArrayList words2;
			string bunch;
			while ((currentLine = ReadLine()) != null)
			{
				// Since ReadLine never returns an empty string, indexing [0] here always has a
				// character to read.
				if (currentLine[0] == '[') return;

				// Splitting on \W+ means any punctuation or space separates words. A line with
				// leading punctuation produces an empty first word.
				words  = Regex.Split(currentLine, @"\W+");
				words2 = new ArrayList();
				bunch  = "";
				foreach (string word in words)
				{
					if (synonymWords.Contains(word))
					{
						Reject("duplicate synonym: " + word);
						continue;
					}
					else
					{
						// Every word on the line maps to the same shared list, so looking up any
						// member returns the whole group. A word that duplicates one seen earlier
						// is left out of the group.
						synonymWords.Add(word, words2);
					}

					words2.Add(word);
					if (bunch.Length > 0)
					{
						bunch = bunch + " " + word;
					}
					else
					{
						bunch = word;
					}
				}

				if (words2.Count == 1)
				{
					// A single-word group is undone, because a word that is its own only synonym
					// adds nothing.
					synonymWords.Remove(words2[0]);
					Reject("only one word on synonym list: " + words2[0]);
				}
				else if (words2.Count > 0)
				{
					Accept(bunch);
				}
			}
		}

		private void ProcessPhrases()
		{
			string[] templates, items;
			string s, lineOK;
			ArrayList t, u;
			int num = 0;

			while ((currentLine = ReadLine()) != null)
			{
				if (currentLine[0] == '[') return;

				// Templates on one line are separated by ';', and all of them share one list u of
				// equivalent templates.
				templates = Regex.Split(currentLine, @"\s*;\s*");
				t = new ArrayList();
				u = new ArrayList();
				lineOK = "";
				num = 0;
				foreach (string template in templates)
				{
					if (synonymPhrases.Contains(template))
					{
						Reject("duplicate phrase template: " + template);
						continue;
					}

					s = Regex.Replace(template, @"[\s\*]+", "");
					if (s.Length == 0)
					{
						Reject("no word in phrase template: " + template);
						continue;
					}

					items = Regex.Split(template.Trim(), @"\s+");
					// A template may have at most 4 items. All templates on a line must have the
					// same count, taken from the first accepted one, because ExpandPhrase
					// substitutes by position.
					if (items.Length > 4)
					{
						Reject("more than 4 items in phrase template: " + template);
						continue;
					}

					if (num < 1)
					{
						num = items.Length;
					}
					else if (num != items.Length)
					{
						Reject("templates have different lengths: " + template);
						continue;
					}

					// build a regular expression from the template by
					// replacing any * with an expression which matches
					// any word at least one character long			
					s = "^" + Regex.Replace(template, @"\*", @"\w+") + "$";

					u.Add(template);
					synonymPhrases.Add(template, u);

					foreach (string item in items)
					{
						if (item == "*") continue;

						if (!phraseWords.Contains(item))
						{
							// phraseWords and phraseRegs are filled in step, so index i in one
							// list lines up with index i in the other. ExpandPhrase relies on this
							// pairing.
							phraseWords.Add(item, new ArrayList());
							phraseRegs.Add(item, new ArrayList());
						}

						t = (ArrayList)phraseWords[item];
						t.Add(template);
						t = (ArrayList)phraseRegs[item];
						t.Add(s);
					}

					if (lineOK.Length == 0)
					{
						lineOK = template;
					}
					else
					{
						lineOK = lineOK + "; " + template;
					}
				}

				if (lineOK.Length > 0)
				{
					Accept(lineOK);
				}
			}
		}

		private void ProcessPhraseEndWords()
		{
			string[] words;
			string s;
			while ((currentLine = ReadLine()) != null)
			{
				if (currentLine[0] == '[') return;

				words = Regex.Split(currentLine, @"\W+");
				s = "";
				foreach (string word in words)
				{
					if (phraseEndWords.Contains(word))
					{
						Reject("duplicate phrase end word: " + word);
						continue;
					}
					else
					{
						phraseEndWords.Add(word, true);
					}

					if (s.Length > 0)
					{
						s = s + " " + word;
					}
					else
					{
						s = word;
					}
				}

				if (s.Length > 0)
				{
					Accept(s);
				}
			}
		}

		public bool IsPhraseWord(string s)
		{
			return phraseWords.Contains(s);
		}

		/// <summary>
		/// True if any word in words[first .. first+count) is a phrase word whose template regex
		/// matches the whole phrase.
		/// </summary>
		public bool IsPhraseMatch(string phrase, string[] words, int first, int count)
		{
			ArrayList t;
			for (int i = first; i < first + count; i++)
			{
				string word = words[i];
				if (phraseWords.Contains(word))
				{
					t = (ArrayList)phraseRegs[word];
					foreach (string s in t)
					{
						if (Regex.IsMatch(phrase, s))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		// expand a phrase into its synonyms, e.g. [pay * bill] -> [pay electric bill]
		public ArrayList ExpandPhrase(string phrase)
		{
			ArrayList list, list3;
			string[] words, items;
			string s = "", t;
			int i;
			bool found;

			found = false;
			s     = "";
			words = null;
			// Takes the first template, in word order and then list order, whose regex matches the
			// entire phrase.
			if (phrase.Length > 0)
			{
				words = Regex.Split(phrase, @"\s+");
				foreach (string word in words)
				{
					if (phraseRegs.Contains(word))
					{
						list = (ArrayList)phraseRegs[word];
						i = 0;
						foreach (string s1 in list)
						{
							if (Regex.IsMatch(phrase, s1))
							{
								found = true;
								s = (string)((ArrayList)phraseWords[word])[i];
								break;
							}
							i++;
						}

						if (found) break;
					}
				}
			}

			list3 = new ArrayList();
			if (found)
			{
				list  = (ArrayList)synonymPhrases[s];
				foreach (string s2 in list)
				{
					t = "";
					items = Regex.Split(s2, @"\s+");
					for (i = 0; i < items.Length; i++)
					{
						if (i > 0) t += " ";

						// replace * with actual word in phrase
						if (items[i] == "*")
						{
							// words[i] is in range because the template and the matching phrase
							// have the same number of items.
							t = t + words[i];
						}
						else
						{
							t = t + items[i];
						}
					}

					list3.Add(t);
				}
			}
			else
			{
				// the phrase has no synonyms, so just use it as is
				list3.Add(phrase);
			}

			return list3;
		}

		// expand a synonym into its synonym list, e.g. _car_ -> _car, auto, automobile_
		public ArrayList ExpandSynonyms(string s)
		{
			ArrayList list;
			if (synonymWords.Contains(s))
			{
				// Returns a copy, so callers cannot change the shared synonym group.
				list = new ArrayList((ArrayList)synonymWords[s]);
			}
			else
			{
				list = new ArrayList();
				list.Add(s);
			}

			return list;
		}

		// expand a list of synonyms into a single list
		public ArrayList ExpandSynonyms(ArrayList l)
		{
			ArrayList list = new ArrayList();
			foreach (string s in l)
			{
				if (synonymWords.Contains(s))
				{
					list.AddRange((ArrayList)synonymWords[s]);
				}
				else
				{
					list.Add(s);
				}
			}

			return list;
		}

		public bool IsPhraseEndWord(string s)
		{
			return phraseEndWords.Contains(s);
		}
	}
}
