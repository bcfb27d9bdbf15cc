/*
 * Expands search terms into related word forms for matching. A word is first cut back to possible
 * base forms by stripping common suffixes, then each base is regrown with s, ing, er, es and ed
 * endings, and finally alternative suffixes and spellings are swapped in. Every generated word is
 * entered in the caller's boost table with the boost of the word it came from, unless it already
 * has one, so the table is changed in place. The private fields carry the current word's list,
 * table and boost from Expand to AddWord and are reset for each word.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

// Created a set of related words to the search term.
// This is a rudimentary class. I'm not a linguist.
// Historical interest: An earlier implementation inverted the regular expression to stem the words
// this took so much space that i switched to this method.

namespace Evbedex
{
	class WordStemmer
	{
		private Hashtable hBoost;
		private ArrayList alWords;
		private float     fBoost;

		Regex reg_s       = new Regex("s$"); 
		Regex reg_e       = new Regex("e$");
        Regex reg_er      = new Regex("er$");
        Regex reg_es      = new Regex("es$");
        Regex reg_ers     = new Regex("ers$");
        Regex reg_ed      = new Regex("ed$");
        Regex reg_ing     = new Regex("ing$");
        Regex reg_eer     = new Regex("eer$");
        Regex reg_ier     = new Regex("ier$");
        Regex reg_ly      = new Regex("ly$");
        Regex reg_ise     = new Regex("ise$");
        Regex reg_ize     = new Regex("ize$");
        Regex reg_or      = new Regex("or$");
        Regex reg_our     = new Regex("our$");
        Regex reg_y       = new Regex("y$");
        Regex reg_ies     = new Regex("ies$");
        Regex reg_able    = new Regex("able$");
        Regex reg_ible    = new Regex("ible$");
        Regex reg_ance    = new Regex("ance$");
        Regex reg_ence    = new Regex("ence$");

        Regex reg_VC      = new Regex("[aeiouy][bdfglmnpstv]$");
        Regex reg_vowel   = new Regex("[aeiou]$");

		public WordStemmer()
		{}

		// Find stem words for a set of words
		public ArrayList Expand(ArrayList words, Hashtable hboost)
		{
			// All words share one output list, so duplicates across inputs are removed in one
			// pass, keeping first-seen order.
			ArrayList wordsx = new ArrayList();

			foreach(string s in words)
			{
				Expand( s, wordsx, hboost);
			}

			return DeleteDups(wordsx);
		}

		// Find stem words for a given word
		public ArrayList Expand(string word, Hashtable hboost)
		{
            ArrayList words = new ArrayList();

			// A leading quote marks an exact term, so the outer characters are stripped, for
			// example "\"run\"" becomes "run", and the term is returned without expansion. The
			// closing quote is assumed rather than checked, and a term of two characters or fewer
			// is kept as it stands.
			if (word.IndexOf('"') == 0)
			{
                if (word.Length > 2)
                {
                    words.Add(word.Substring(1,word.Length-2));
                }
                else
                {
                    words.Add(word);
                }
                return words;
			}
			else
			{
                words.Add(word);
			}
			return Expand(words, hboost);
		}

		private void Expand(string word, ArrayList words, Hashtable hboost)
		{
			hBoost = hboost;
			alWords= words;
			// A word with no entry in the table gives its variants a boost of 1.0.
			if (hBoost.Contains(word))
			{
				fBoost = (float) hBoost[word];
			}
			else
			{
				fBoost = 1.0f;
			}

			// The list overload reaches here without the quote check of the single-word overload,
			// so quoted terms are stripped here too; like phrases, they are added without a boost
			// entry.
			if (word.IndexOf('"') == 0)
			{
				if (word.Length > 2)
				{
					words.Add(word.Substring(1,word.Length-2));
				}
				else
				{
					words.Add(word);
				}
				return;
			}

			// If this is a phrase
			if (word.IndexOf(' ') > 0)
			{
				// A space after the first character marks a phrase, which is kept whole.
				words.Add(word);
				return;
			}
			string mod;
			ArrayList base_words = new ArrayList();
			base_words.Add(word);

			// Each matching suffix adds one stripped form, so "walkers" yields "walker" and "walk"
			// alongside itself; "er" does not match it because the word ends in "s".
			if (reg_s.IsMatch(word))
			{
				base_words.Add(reg_s.Replace(word,""));
			}
			if (reg_er.IsMatch(word))
			{
				base_words.Add(reg_er.Replace(word,""));
			}
			if (reg_ers.IsMatch(word))
			{
				base_words.Add(reg_ers.Replace(word,""));
			}
			if (reg_ed.IsMatch(word))
			{
				base_words.Add(reg_ed.Replace(word,""));
			}
			if (reg_ing.IsMatch(word))
			{
				mod = reg_ing.Replace(word,"");
				// Stems of two letters or fewer are dropped. A doubled final letter is undone, so
				// "running" becomes "run"; otherwise a vowel-consonant ending also gets an e form,
				// so "hoping" gives "hope" and "hop".
				if (mod.Length > 2)
				{
					if (mod[mod.Length-2] == mod[mod.Length-1])
					{
						mod = mod.Substring(0,mod.Length-1);
					}
					else if (reg_VC.IsMatch(mod))
					{
						base_words.Add(mod+"e");
					}
					base_words.Add(mod);
				}
			}
			if (reg_eer.IsMatch(word))
			{
				base_words.Add(reg_eer.Replace(word,""));
			}
			if (reg_ier.IsMatch(word))
			{
				base_words.Add(reg_ier.Replace(word,""));
			}
			if (reg_ly.IsMatch(word))
			{
				base_words.Add(reg_ly.Replace(word,""));
			}
			if (reg_ise.IsMatch(word))
			{
				base_words.Add(reg_ise.Replace(word,""));
			}
			if (reg_ize.IsMatch(word))
			{
				base_words.Add(reg_ize.Replace(word,""));
			}
			foreach(string bw in base_words)
			{
				AddWord(bw);
				AddWord(bw+"s");
				// Base words still ending in ing get only the plain and s forms.
				if (!reg_ing.IsMatch(bw))
				{
					// A vowel-consonant ending doubles its last letter and a final e is dropped
					// before the endings are added, so "run" gives "running" and "runned", and
					// "hope" gives "hoping" and "hoped".
					if (reg_VC.IsMatch(bw))
					{
						mod = bw + bw[bw.Length-1];
					}
					else if (reg_e.IsMatch(bw))
					{
						mod = bw.Substring(0,bw.Length-1);
					}
					else
					{
						mod = bw;
					}
					AddWord(mod + "ing");
					AddWord(mod + "er");
					AddWord(mod + "es");
					AddWord(mod + "ed");
				}
			}
			// Suffix and spelling swaps are made from the original word only, not from the
			// stripped bases.
			if (reg_ise.IsMatch(word))
			{
				AddWord(reg_ise.Replace(word,"ize"));
			}
			if (reg_ize.IsMatch(word))
			{
				AddWord(reg_ize.Replace(word,"ise"));
			}
			if (reg_or.IsMatch(word))
			{
				AddWord(reg_or.Replace(word,"er"));
			}
			if (reg_er.IsMatch(word))
			{
				AddWord(reg_er.Replace(word,"or"));
			}
			if (reg_our.IsMatch(word))
			{
				AddWord(reg_our.Replace(word,"or"));
			}
			if (reg_y.IsMatch(word))
			{
				AddWord(reg_y.Replace(word,"ies"));
			}
			if (reg_ies.IsMatch(word))
			{
				AddWord(reg_ies.Replace(word,"y"));
			}
			if (reg_able.IsMatch(word))
			{
				AddWord(reg_able.Replace(word,"ible"));
			}
			if (reg_ible.IsMatch(word))
			{
				AddWord(reg_ible.Replace(word,"able"));
			}
			if (reg_ance.IsMatch(word))
			{
				AddWord(reg_ance.Replace(word,"ence"));
			}
			if (reg_ence.IsMatch(word))
			{
				AddWord(reg_ence.Replace(word,"ance"));
			}
			if (word == "color")
			{
				AddWord("colour");
			}
			if (word == "colour")
			{
				AddWord("color");
			}
			if (word == "licence")
			{
				AddWord("license");
			}
			if (word == "license")
			{
				AddWord("licence");
			}
			// Pronouns are swapped with each other in both directions.
			if (word == "his")
			{
				AddWord("her");
			}
			if (word == "his")
			{
				AddWord("their");
			}
			if (word == "her")
			{
				AddWord("his");
			}
			if (word == "her")
			{
				AddWord("their");
			}
			if (word == "their")
			{
				AddWord("his");
			}
			if (word == "their")
			{
				AddWord("her");
			}
			if (word == "receive")
			{
				AddWord("recieve");
			}
			if (word == "recieve")
			{
				AddWord("receive");
			}
		}

		/// <summary>
		/// Duplicates are appended here and removed later by DeleteDups; the first boost stored for
		/// a word is kept.
		/// </summary>
		private void AddWord(string word)
		{
			alWords.Add(word);
			if (!hBoost.Contains(word))
			{
				hBoost.Add(word,fBoost);
			}
		}

		/// <summary>
		/// Keeps the first occurrence of each word and preserves list order.
		/// </summary>
		private ArrayList DeleteDups(ArrayList words)
		{
			Hashtable hs = new Hashtable();
			ArrayList words2 = new ArrayList();
			foreach(string w in words)
			{
				if (!hs.Contains(w))
				{
					hs.Add(w,true);
					words2.Add(w);
				}
			}
			return words2;
		}
	}
}
