/*
 * Declares what a string store offers: entries by key with value and draft, versioned groups,
 * transactions, and opening and closing.
 */
namespace BranoVex
{
	internal interface IALDatabase
	{
		string[] GetEntryIDList();

		string[] GetGroupNameList();

		void CreateOrUpdateEntry(string key, string value, string draft);

		void CreateOrUpdateGroup(string name, int version);

		string EntryValueForKey(string key);

		int GetGroupVersion(string groupName);

		ALLanguageEntry EntryForKey(string key);

		void BeginTransaction();

		void CommitTransaction();

		void RollbackTransaction();

		void Open();

		void Close();
	}
}
