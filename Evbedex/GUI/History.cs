/*
 * Keeps a browser-style back/forward list of entries with a cursor, capped at a maximum size;
 * navigation methods move the cursor and return an empty entry when they cannot move.
 */
using System;
using System.Collections;

namespace Evbedex.GUI
{
	public class History
	{
		private ArrayList history;	//HistoryEntry

		/// <summary>
		/// Index of the shown entry, or -1 while the list is empty.
		/// </summary>
		private int current;
		private int maxSize;

		public History(int MaxSize)
		{
			history = new ArrayList();
			current = -1;
			maxSize = MaxSize;
		}

		public void Add(HistoryEntry Search)
		{
			// Adding after going back drops the forward entries: with 5 entries and current 2,
			// RemoveRange(3, 2) leaves 3 before the new one.
			if (current + 1 < history.Count)
			{
				history.RemoveRange(current + 1, history.Count - 1 - current);
			}
			current++;
			history.Add(Search);
			// Evicts the oldest entries and shifts the cursor so it still points at the newly
			// added one.
			while (history.Count > maxSize)
			{
				history.RemoveAt(0);
				current--;
			}
		}

		public HistoryEntry Back()
		{
			if (current > 0)
			{
				current--;
				return (HistoryEntry)history[current];
			}
			// Callers get an entry with a null Value instead of null when there is nothing
			// earlier.
			return new HistoryEntry();
		}

		public HistoryEntry Forward()
		{
			if (current + 1 < history.Count)
			{
				current++;
				return (HistoryEntry)history[current];
			}
			return new HistoryEntry();
		}

		public HistoryEntry Current()
		{
			if (history.Count > 0)
				return (HistoryEntry)history[current];
			return new HistoryEntry();
		}

		public bool HasForward()
		{
			return current < history.Count - 1;
		}

		public bool HasBack()
		{
			return current > 0;
		}

		public bool HasCurrent()
		{
			return current >= 0;
		}
	}

	public class HistoryEntry
	{
		public object Value;
		public HistoryEntryType Type;

		public HistoryEntry(object HistoryValue, HistoryEntryType type)
		{
			this.Value = HistoryValue;
			this.Type = type;
		}

		public HistoryEntry()
		{
			this.Value = null;
		}
	}
}
