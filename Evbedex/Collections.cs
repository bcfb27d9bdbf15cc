using System;
using System.Collections;

namespace Evbedex
{
	// The generic class that encapsulates operation on a list of sets.
	
	public class Collections
	{
		private Hashtable coll;
		private Hashtable lists;
		private ArrayList memberSet;

		public Collections(ArrayList memberset)
		{
			coll = new Hashtable();
			lists = new Hashtable();
			memberSet = (ArrayList) memberset.Clone();	// Clone so the user can't change it
		}

		public ArrayList MemberSet
		{
			get {
				return (ArrayList)memberSet.Clone();
			}
		}

		// Create a set
		public void Add(string collection)
		{
			// Throws if a set with this name already exists.
			coll.Add(collection,new Hashtable());
		}

		// Add a member to a set. Create set if necessary.
		public void Add(string collection, string member)
		{
			Hashtable members_of;
			if (coll.Contains(collection))
			{
				members_of = (Hashtable) coll[collection];
				if (!members_of.Contains(member))
				{
					members_of.Add(member,true);
				}
			}
			else
			{
				members_of = new Hashtable();
				members_of.Add(member,true);
				coll.Add(collection,members_of);
			}
			// The rebuild scans every set, so its cost grows with the number of sets.
			MakeList(member);
		}
		
		// Determine if a set exists
		public bool Contains(string collection)
		{
			return coll.Contains(collection);
		}

		public bool Contains(string collection, string member)
		{
			if (coll.Contains(collection))
			{
				Hashtable members_of = (Hashtable) coll[collection];
				return members_of.Contains(member);
			}
			return false;
		}
		// Remove a member from a given set
		// if this is the last member, remove the set.
		public void Remove(string collection, string member)
		{
			if (coll.Contains(collection) )
			{
				Hashtable member_of = (Hashtable) coll[collection];
				if (member_of.Contains(member))
				{
					member_of.Remove(member);
				}
			}
			// An emptied set is kept, not deleted.
			MakeList(member);
		}

		// Delete a set
		public void Remove(string collection)
		{
			if (coll.Contains(collection))
			{
				Hashtable member_of = (Hashtable) coll[collection];
				// The set is removed before its members' lists are rebuilt, so they no longer show
				// it.
				coll.Remove(collection);
				foreach(DictionaryEntry e in member_of)
				{
					MakeList((string) e.Key);
				}
			}
		}

		// Modify the name of a set
		public void Rename(string collection, string newname)
		{
			if (coll.Contains(collection) && newname != collection)
			{
				
				Hashtable member_of = (Hashtable) coll[collection];
				// Throws if newname already names another set, before the old name is removed, so
				// the set and its members stay under the old name.
				coll.Add(newname, member_of);
				coll.Remove(collection);
				foreach(DictionaryEntry e in member_of)
				{
					MakeList((string) e.Key);
				}
			}
		}

		public ArrayList CollectionsOf(string member)
		{
			ArrayList al;
			if (lists.Contains(member))
			{
				// Clone so caller can't change our array list
				al = (ArrayList) lists[member];
				al = (ArrayList) al.Clone();
			}
			else
			{
				al = new ArrayList();
			}

			return al;
		}

		// A list is the set of all of the sets that a file is in. This is computed
		// whenever a set or membership changes
		private ArrayList MakeList(string member)
		{
			if (lists.Contains(member))
			{
				lists.Remove(member);
			}

			ArrayList al = new ArrayList();

			foreach (DictionaryEntry e in coll)
			{
				Hashtable ht = (Hashtable) e.Value;
				if (ht.Contains(member))
				{
					al.Add(e.Key);
				}
			}

			// Even members in no set get an empty list entry here.
			lists[member] = al;
			return al;
		}
	}
}
