/*
 * Caches per-language database objects in a dictionary and loads or saves them as binary files
 * under a data directory, named as language plus DBfileExtension. GetDatabaseForLanguage returns a
 * cached database, otherwise parses the file, otherwise creates an empty ALDatabaseMem when asked,
 * and caches any non-null result. PersistDatabaseForLanguage writes back only databases already in
 * the cache. The file holds a header string, then a count-prefixed list of entries (key, nullable
 * value, nullable draft), then a count-prefixed list of groups (name, version).
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BranoVex
{
	internal class ALDBFactoryMem : IALDBFactory
	{
		private const string FileFormatHeader = "ALDatabaseMem.v1";

		/// <summary>
		/// Keyed by language; a database must be fetched through GetDatabaseForLanguage before
		/// PersistDatabaseForLanguage can save it.
		/// </summary>
		private Dictionary<string, IALDatabase> databases = new Dictionary<string, IALDatabase>();
		internal string DBfileExtension = ".zallezo";

		public IALDatabase GetDatabaseForLanguage (string language, bool createIfNotExists, string dataDir)
		{
			// A null language or directory yields null and leaves the cache untouched.
			if (language == null || dataDir == null) return null;
		
			
			
			IALDatabase toReturn = null;
			if(databases.ContainsKey (language))
			{
				return databases [language];
			}
			
			if(toReturn == null)
			{
			
				var filePath = Path.Combine(dataDir, language + DBfileExtension);
				ALLog.Debug("DB for {0} not found, trying to parse file: {1}", language, filePath);
				if (File.Exists(filePath))
				{
					
					using (FileStream fs = File.Open(filePath, FileMode.Open))
					{
						try
						{
							// ReadDatabase returns null on a header mismatch, and a parse
							// exception such as EndOfStreamException on a truncated file is logged
							// and also treated as no database.
							toReturn = ReadDatabase(fs);
						}
						catch (Exception)
						{
							ALLog.Error("Could not read db file: {0}", filePath);
							toReturn = null;
						}
					}

					ALLog.Debug("Loaded db from file: {0}. object: {1}", filePath, toReturn);
				} 
			}
			
			// A missing or unreadable file is replaced by a new empty database only when creation
			// is requested.
			if(toReturn == null && createIfNotExists)
			{
				toReturn = new ALDatabaseMem();				
			}
			
			// Null results are not cached, so a later call tries the file again.
			if (toReturn != null )
			{

				lock (databases)
				{
					databases[language] = toReturn;
				}
			}
			
			return toReturn;
  
		}
		
		
		public void PersistDatabaseForLanguage (string language, string dataDir)
		{
			ALLog.Debug("PersistDatabaseForLanguage : {0}, {1}", language, dataDir);
			IALDatabase db = null;
			lock (databases)
			{
				if (databases.ContainsKey(language))
				{
					db = databases [language];
     
					var filePath = Path.Combine(dataDir, language + DBfileExtension);
     
					// FileMode.Create truncates any existing file, and the cast throws if the
					// cached object is not an ALDatabaseMem.
					using (FileStream fs = File.Open(filePath, FileMode.Create))
					{
						WriteDatabase(fs, (ALDatabaseMem)db);
					}

					ALLog.Debug("Wrote DB for {0} to file: {1}", language, filePath);
				}
			}
		}

		public bool IsLanguageSupported (string language, string dataDir)
		{
			var toReturn = databases.ContainsKey (language);
			if(toReturn == false)
			{
				// Passing false means only an existing, readable file makes the language
				// supported; the result is read back from the cache.
				GetDatabaseForLanguage(language, false, dataDir); 
				
				toReturn = databases.ContainsKey (language);
			}			
			return toReturn;
		}

		private static ALDatabaseMem ReadDatabase (Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			if (reader.ReadString() != FileFormatHeader)
			{
				return null;
			}

			ALDatabaseMem db = new ALDatabaseMem();

			// Reads must follow the exact order WriteDatabase uses, or every later field is
			// misaligned.
			int entryCount = reader.ReadInt32();
			for (int i = 0; i < entryCount; i++)
			{
				string key = reader.ReadString();
				string value = ReadNullableString(reader);
				string draft = ReadNullableString(reader);
				db.CreateOrUpdateEntry(key, value, draft);
			}

			int groupCount = reader.ReadInt32();
			for (int i = 0; i < groupCount; i++)
			{
				string name = reader.ReadString();
				int version = reader.ReadInt32();
				db.CreateOrUpdateGroup(name, version);
			}

			return db;
		}

		private static void WriteDatabase (Stream stream, ALDatabaseMem db)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(FileFormatHeader);

			string[] keys = db.GetEntryIDList();
			writer.Write(keys.Length);
			foreach (string key in keys)
			{
				ALLanguageEntry entry = db.EntryForKey(key);
				writer.Write(key);
				// A key with no entry is written with both strings absent, so it reloads with null
				// value and draft.
				WriteNullableString(writer, entry != null ? entry.Value : null);
				WriteNullableString(writer, entry != null ? entry.Draft : null);
			}

			string[] groups = db.GetGroupNameList();
			writer.Write(groups.Length);
			foreach (string name in groups)
			{
				writer.Write(name);
				writer.Write(db.GetGroupVersion(name));
			}

			// The writer is not disposed, so Flush pushes buffered bytes into the stream before
			// the caller's using block closes it.
			writer.Flush();
		}

		private static string ReadNullableString (BinaryReader reader)
		{
			// The flag keeps null distinct from an empty string: null is stored as a single false
			// byte, while an empty string is stored as true followed by a zero-length string.
			return reader.ReadBoolean() ? reader.ReadString() : null;
		}

		private static void WriteNullableString (BinaryWriter writer, string value)
		{
			writer.Write(value != null);
			if (value != null)
			{
				writer.Write(value);
			}
		}
		
	}
}
