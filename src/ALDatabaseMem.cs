/*
 * Holds language entries and group version numbers in two in-memory dictionaries behind the
 * IALDatabase interface. Reads return null or -1 for unknown keys instead of throwing. Open, Close
 * and the transaction calls have empty bodies, so writes take effect at once and need no call
 * order.
 */
using System;
using System.Collections.Generic;

namespace BranoVex
{
	[Serializable]
	internal class ALDatabaseMem : IALDatabase
	{
		Dictionary<string,ALLanguageEntry> languageEntries = new Dictionary<string, ALLanguageEntry>();
		Dictionary<string, int> groupVersions = new Dictionary<string, int>();
		
		public string[] GetEntryIDList ()
		{
			string[] toReturn = new string[languageEntries.Keys.Count];
			languageEntries.Keys.CopyTo(toReturn, 0);
			return toReturn;
		}

		public string[] GetGroupNameList ()
		{
			string[] toReturn = new string[groupVersions.Keys.Count];
			groupVersions.Keys.CopyTo(toReturn, 0);
			return toReturn;
		}
		
		/// <summary>
		/// A new entry gets value and draft exactly as passed; an existing entry has each field
		/// replaced, and a null or empty argument clears that field to null.
		/// </summary>
		public void CreateOrUpdateEntry (string key, string value, string draft)
		{
			ALLanguageEntry entry = null;
			languageEntries.TryGetValue(key, out entry);
			 
			if (entry==null)
			{
				entry = new ALLanguageEntry(key,value,draft);
				languageEntries.Add(key,entry);
			}
			else
			{
				if (value!=null && value.Length>0)
				{
					entry.Value = value;
				}
				else
				{
					entry.Value=null;
				}
	
				 
				if (draft!=null && draft.Length>0)
				{
					entry.Draft = draft;
				}
				else
				{
					entry.Draft = null;
				}
			}
		}

		public void CreateOrUpdateGroup (string name, int version)
		{
			// Indexer assignment adds or overwrites, so a repeated name keeps only the last
			// version given.
			groupVersions[name] = version;
		}

		public string EntryValueForKey (string key)
		{
			if (languageEntries.ContainsKey(key))
			{
				return languageEntries[key].Value;
			}
			return null;
		}

		public int GetGroupVersion (string groupName)
		{
			if (groupVersions.ContainsKey(groupName))
			{
				return groupVersions[groupName];
			}
			return -1;
		}
		
		public ALLanguageEntry EntryForKey(string key)
		{
			ALLanguageEntry toReturn = null;
			languageEntries.TryGetValue(key, out toReturn);
			return toReturn;
		}

		/// <summary>
		/// Nothing is buffered, so a rollback after CreateOrUpdateEntry or CreateOrUpdateGroup
		/// undoes nothing.
		/// </summary>
		public void BeginTransaction ()
		{
		}

		public void CommitTransaction ()
		{
		}

		public void RollbackTransaction ()
		{
		}

		public void Open ()
		{
		}

		public void Close ()
		{
		}
	}
}
