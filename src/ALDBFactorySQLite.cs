/*
 * Opens and caches one SQLite database per language, stored as "<language>.sqlite" in the given
 * data directory. GetDatabaseForLanguage returns the cached instance or builds and caches a new
 * one. IsLanguageSupported counts a language as supported once it is cached, and otherwise tries
 * to load it from an existing file.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace BranoVex
{
    internal class ALDBFactorySQLite : IALDBFactory
    {
		/// <summary>
		/// Keyed by language; filled only by GetDatabaseForLanguage.
		/// </summary>
		private Dictionary<string, IALDatabase> databases = new Dictionary<string, IALDatabase>();
		
        public ALDBFactorySQLite()
        {
        }

        public IALDatabase GetDatabaseForLanguage(string language, bool createIfNotExists, string dataDir)
        {
            // A null language or directory yields null and caches nothing.
            if (language == null || dataDir == null)
            {
                return null;
            }
            
			IALDatabase db = null;
            if (databases.ContainsKey(language))
				db = databases[language];

			if (db == null)
			{
				var dbPath = Path.Combine(dataDir, GetDBFileName(language));

				FileInfo fileDB = new FileInfo (dbPath);
				// A missing file with creation off returns null without caching, so later calls
				// check the file again.
				if (!createIfNotExists && !fileDB.Exists)
				{
					return db;
				}
			
				db = new ALDatabaseSqlite(dbPath);

				lock (databases)
	            {
					databases[language] = db;
	            }
			}
		
			return db;
		}

		public void PersistDatabaseForLanguage(string language, string dataDir) {
            // do nothing here for sqlite atm
        }

        public bool IsLanguageSupported(string language, string dataDir)
        {
            var supported = databases.ContainsKey(language);
			if (!supported)
			{
			    // try to get db by default
			    GetDatabaseForLanguage(language, false, dataDir);
                supported = databases.ContainsKey(language);
			}
            return supported;
        }

        private string GetDBFileName(string language)
        {
            // For example, "en" gives "en.sqlite".
            return string.Format("{0}.sqlite", language);
        }

    }
}
