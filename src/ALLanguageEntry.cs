/*
 * Holds one translation entry: a key fixed at construction, plus its value and draft text, both of
 * which can be replaced later.
 */
using System;

namespace BranoVex
{
    [Serializable]
    class ALLanguageEntry
    {
        string key;
        string value;
        string draft;
        
		internal ALLanguageEntry(string key, string value, string draft)
        {
            this.key = key;
            this.value = value;
            this.draft = draft;
        }

		internal string Key
		{
			get { return key; }
		}
		
		internal string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		internal string Draft
		{
			get { return draft; }
			set { this.draft = value; }
		}
    }
}
