/*
 * Keeps localized string entries in per-language SQLite databases and updates them from a streamed
 * JSON server response. ALDatabase's constructor prepares storage through the config's archive,
 * loads and refreshes the app info, and sets initialized only once a base-language database could
 * be obtained from the factory. Lookups and the response parser all reach the databases through
 * the factory with the same database directory, and they lock each language database object while
 * using it. parseResponse accepts app settings only when the response version is newer than the
 * stored one. It rewrites a group's entries inside a transaction only when the server's group
 * version exceeds the local one. ALDatabaseSqlite is the per-language store with two tables and
 * reusable prepared commands, and ALStringPosition pairs a key with an optional on-screen
 * rectangle.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;

using System.Linq;

namespace BranoVex {
	/// <summary>
	/// Callers should check initialized before using the lookup methods, because an early return in
	/// the constructor can leave appInfo, dbFactory and dbDirectory unset.
	/// </summary>
	internal class ALDatabase {
		/// <summary>
		/// Hands out the IALDatabase for each language; every call through it passes dbDirectory,
		/// so all languages share one directory.
		/// </summary>
		private IALDBFactory dbFactory;
		private ALAppInfo appInfo;
		/// <summary>
		/// Derived from the data path and the app id, so it can only be set after appInfo has been
		/// loaded.
		/// </summary>
		private string dbDirectory;

		internal bool initialized;

		/// <summary>
		/// The steps run in order and each one stops initialization on failure: create files and
		/// directories, load the stored app info, let the config refresh it, resolve the database
		/// directory, then probe for the base-language database.
		/// </summary>
		internal ALDatabase (IALConfig config) {
			ALLog.Debug ("new ALDatabase with storageDir : {0}, settingsFileDir: {1}, settingsFileName: {2}", config.Settings.DataPath, config.Settings.SettingsFilePath, config.Settings.SettingsFileName);

			bool isInitialized = false;
			try {
				// An exception here is logged and treated the same as a false result, because
				// isInitialized keeps its default of false.
				isInitialized = config.ALArchive.CreateFilesAndDirectories (config.Settings.DataPath, config.Settings.SettingsFilePath, config.Settings.SettingsFileName, true);
			} catch (Exception e) {
				ALLog.Error ("Exception trying to create Zallezo data structure! {0}", e);
			}
			if (!isInitialized) {
				// Critical zallezo problem, stop further initialization
				return;
			}

			try {
				appInfo = config.ALArchive.LoadAppInfo (config.Settings.DataPath, config.Settings.SettingsFilePath, config.Settings.SettingsFileName, null);
			} catch (Exception e) {
				ALLog.Error ("Exception to read AppInfo from file! {0}", e);
			}

			// appInfo can still be null here !
			if (appInfo == null) {
				// Critical zallezo problem, stop further initialization
				return;
			}

			// The config may hand back a different object; from here on the returned one is used,
			// including for AppId just below.
			appInfo = config.LoadCurrentAppInfo (appInfo);

			dbDirectory = config.ALArchive.GetDatabaseDir (config.Settings.DataPath, appInfo.AppId);
			dbFactory = config.ALDBFactory;

			IALDatabase defaultDb = null;
			ALLog.Debug ("Checking for Sqlite availability...");
			try {
				// createIfNotExists is false, so this only probes; an exception is swallowed and
				// counts the same as a null result, leaving initialized false.
				defaultDb = config.ALDBFactory.GetDatabaseForLanguage (appInfo.BaseLanguage, false, dbDirectory);
			} catch (Exception) {
			}

			if(defaultDb == null) {
				return;
			}

			initialized = true;
		}

		internal ALAppInfo AppInfo {
			get { return appInfo; }
		}

		private IALDatabase GetDatabaseForLanguage (string lang, bool createIfNotExists) {
			return dbFactory.GetDatabaseForLanguage (lang, createIfNotExists, dbDirectory);
		}

		public void PersistDatabaseForLanguage (string language) {
			dbFactory.PersistDatabaseForLanguage (language, dbDirectory);
		}

		internal bool IsLanguageSupported (string language) {
			return dbFactory.IsLanguageSupported (language, dbDirectory);
		}

		/// <summary>
		/// Returns null when the language has no database, the key has no row, or the read fails; a
		/// row whose value column is NULL comes back as an empty string from EntryValueForKey.
		/// </summary>
		internal string ValueWithKey (string key, string language) {
			IALDatabase db = GetDatabaseForLanguage (language, false);

			string valueFromDb = null;
			if (db != null) {
				// Locking on the database instance serializes this read with any other thread that
				// locks the same instance, as parseResponse does while it writes a group.
				lock (db) {
					valueFromDb = db.EntryValueForKey (key);
				}
			}

			return valueFromDb;
		}

		/// <summary>
		/// Returns null when there is no database or no row; NULL value or draft columns become
		/// empty strings in the returned entry.
		/// </summary>
		internal ALLanguageEntry entryWithKey (string key, string language) {
			IALDatabase db = GetDatabaseForLanguage (language, false);

			ALLanguageEntry entry = null;
			if (db != null) {
				lock (db) {
					entry = db.EntryForKey (key);
				}
			}

			return entry;
		}

		/// <summary>
		/// -1 stands for no database, no group row or a NULL version, so any server group version
		/// of 0 or more counts as newer in parseResponse.
		/// </summary>
		private int GetGroupVersion (string groupName, string language) {
			IALDatabase db = GetDatabaseForLanguage (language, false);
			int version = -1;
			if (db != null) {
				lock (db) {
					version = db.GetGroupVersion (groupName);
				}
			}

			return version;
		}


		/// <summary>
		/// Returns true only after the whole object has been read and the app info stored; it
		/// returns false for a null stream, an unreadable version, or any exception that reaches
		/// the outer catch, including the wrapped ones thrown by the nested data parsing.
		/// </summary>
		internal bool parseResponse (System.IO.Stream response, IALConfig config) {
			if (response == null) {
				ALLog.Debug ("parseResponse failed, response is null!");
				return false;
			}

			try {

				// Disposing the reader also closes the response stream, so the caller cannot read
				// it again afterwards.
				using (System.IO.StreamReader streamReader = new System.IO.StreamReader (response, System.Text.Encoding.UTF8)) {
					ALLog.Verbose ("parsing Server response...");
					using (JsonTextReader jsonReader = new JsonTextReader (streamReader)) {
						if (jsonReader == null) {
							ALLog.Verbose ("Empty Response");
							return false;
						}

						// Counts entries handed to the database, including those of a group that
						// is later rolled back; the finally logs it even when parsing throws.
						long parsedEntries = 0;
						try {
							// versionRead gates every other known property, so "__v" must come
							// before them; parseBaseLanguage is true only when the response is
							// newer; baseLanguageRead lets "baseLanguage" take precedence over
							// "masterLanguage".
							int version = -1;
							bool baseLanguageRead = false;
							bool versionRead = false, parseBaseLanguage = false;
							jsonReader.Read ();
							if (jsonReader.TokenType != JsonToken.StartObject) {
								throw new System.IO.IOException ("Expected start of response object!");
							}

							// Every property value is consumed by a ReadAs call, by Skip or by a
							// nested loop, so the next Read lands on the next top-level property
							// name.
							while (jsonReader.Read ()) {
								string propertyName = null;
								if (jsonReader.TokenType.Equals (JsonToken.PropertyName)) {
									propertyName = (string)jsonReader.Value;
									switch (propertyName) {
									case "__v":
										try {
											// A JSON null makes the cast from int? throw, which is
											// caught below and returns false. Example: stored
											// AppVersion 3 and "__v": 5 enable the settings and
											// set AppVersion to 5, while "__v": 3 skips the
											// settings but still parses "data".
											version = (int)jsonReader.ReadAsInt32 ();
											versionRead = true;
											if (appInfo.AppVersion < version) {
												// only store current version if the response we got is actually newer
												parseBaseLanguage = true;
												// Only appInfo in memory changes here; it is written
												// out by StoreCurrentAppInfo once the whole response
												// has parsed without an exception.
												appInfo.AppVersion = version;
											} 
										} catch (Exception e) {
											ALLog.Error ("Error 113 - Missing Version Info.", e);
											jsonReader.Close ();
											streamReader.Close ();
											return false;
										}
										break;
									case "baseLanguage":
										if (!versionRead) {
											throw new System.IO.IOException ("Trying to parse app data/fields without reading version!");
										}
										if (parseBaseLanguage) {
											try {
												appInfo.BaseLanguage = jsonReader.ReadAsString ();
												baseLanguageRead = true;
											} catch (System.IO.IOException e) {
												ALLog.Error ("Error 114 - Missing Baselanguage.", e);
												return false;
											}
										} else {
											jsonReader.Skip ();
										}
										break;
									// Serves as a fallback. If it comes after "baseLanguage" it is
									// skipped, and if it comes first, a later "baseLanguage"
									// overwrites it, so "baseLanguage" wins in either order.
									case "masterLanguage":
										if (!versionRead) {
											throw new System.IO.IOException ("Trying to parse app data/fields without reading version!");
										}
										if (parseBaseLanguage && !baseLanguageRead) {
											try {
												appInfo.BaseLanguage = jsonReader.ReadAsString ();
												baseLanguageRead = true;
											} catch (System.IO.IOException e) {
												ALLog.Error ("Error 115 - Missing Baselanguage.", e);
												return false;
											}
										} else {
											jsonReader.Skip ();
										}
										break;
									case "collectMissingEnabled":
										if (!versionRead) {
											throw new System.IO.IOException ("Trying to parse app data/fields without reading version!");
										}
										if (parseBaseLanguage) {
											try {
												// A JSON null makes .Value throw an
												// InvalidOperationException, which is not an
												// IOException; it reaches the outer catch and the
												// method returns false.
												appInfo.CollectMissingEnabled = jsonReader.ReadAsBoolean().Value;
											} catch (System.IO.IOException e) {
												ALLog.Error ("Error 116 - Missing collectMissingEnabled.", e);
												return false;
											}
										} else {
											jsonReader.Skip ();
										}
										break;
									case "draftModeEnabled":
										if (!versionRead) {
											throw new System.IO.IOException ("Trying to parse app data/fields without reading version!");
										}
										if (parseBaseLanguage) {
											try {
												appInfo.DraftModeEnabled = jsonReader.ReadAsBoolean().Value;
											} catch (System.IO.IOException e) {
												ALLog.Error ("Error 117 - Missing draftModeEnabled.", e);
												return false;
											}
										} else {
											jsonReader.Skip ();
										}
										break;
									// Expected shape: "data" maps language to group, each group
									// holds "version" and "entries", and each entry id maps to an
									// object with "v" (value) and "d" (draft).
									case "data":
										if (!versionRead) {
											throw new System.IO.IOException ("Trying to parse app data/fields without reading version!");
										}

										ALLog.Verbose ("Parsing entry data...");
										try {
											// read startObject: {
											jsonReader.Read ();
											if (jsonReader.TokenType != JsonToken.StartObject) {
												throw new System.IO.IOException ("Expected start of data object!");
											}

											// loop through languages
											while (jsonReader.Read () && jsonReader.TokenType != JsonToken.EndObject) {

												if (jsonReader.TokenType != JsonToken.PropertyName) {
													throw new System.IO.IOException ("Expected propertyName!");
												}
												string lang = (string)jsonReader.Value;
												ALLog.Verbose ("Parsing language: '{0}'", lang);
												// createIfNotExists is true, so a language that is
												// new to this device gets its own database here.
												IALDatabase langDB = GetDatabaseForLanguage (lang, true);
												
												// start of language object
												jsonReader.Read ();
												if (jsonReader.TokenType != JsonToken.StartObject) {
													throw new System.IO.IOException ("Expected start of language object!");
												}

												// loop through groups
												while (jsonReader.Read () && jsonReader.TokenType != JsonToken.EndObject) {
													
													if (jsonReader.TokenType != JsonToken.PropertyName) {
														throw new System.IO.IOException ("Expected propertyName!");
													}
													string group = (string)jsonReader.Value;
													ALLog.Verbose ("Parsing group: '{0}'", group);
													// Reset for each group; "version" must come before
													// "entries" inside the group object, or the entries
													// are rejected.
													bool groupVersionRead = false;
													int serverGroupVersion = -1;
													int localGroupVersion = -1;
													try {
													// start of group object
													jsonReader.Read ();
													if (jsonReader.TokenType != JsonToken.StartObject) {
														throw new System.IO.IOException ("Expected start of group object!");
													}

													while (jsonReader.Read () && jsonReader.TokenType != JsonToken.EndObject) {
														if (jsonReader.TokenType != JsonToken.PropertyName) {
															throw new System.IO.IOException ("Expected propertyName!");
														}
														string propname = (string)jsonReader.Value;
														if (propname.Equals ("version")) {
															serverGroupVersion = (int)jsonReader.ReadAsInt32 ();	// group version
															groupVersionRead = true;
															// The local version is looked up as soon as the
															// server version is known, and the comparison below
															// uses it.
															localGroupVersion = GetGroupVersion(group, lang);
														}
														else if (propname.Equals ("entries")) {		// group content (keys)
															if (!groupVersionRead) {
																throw new System.IO.IOException ("Trying to parse entries without reading groupVersion!");
															}
															// Example: local 2 and server 3 rewrite the group;
															// an unknown group (-1) with server 0 is written;
															// equal versions skip the whole entries object
															// unread.
															if(localGroupVersion < serverGroupVersion) {
																try {
																	// The lock is held for the whole group. The group
																	// row and its entries share one transaction, and any
																	// exception rolls back what was written so far for
																	// this group and is rethrown.
																	lock (langDB) {
																		langDB.BeginTransaction ();
																		try {
																		// The new group version is written before the
																		// entries, inside the same transaction, so a
																		// rollback also restores the old version.
																		langDB.CreateOrUpdateGroup (group, serverGroupVersion);

																		// start of entries object
																		jsonReader.Read ();
																		if (jsonReader.TokenType != JsonToken.StartObject) {
																			throw new System.IO.IOException ("Expected start of entries object!");
																		}

																		// loop through entries, aka keys (entryId)
																		while (jsonReader.Read () && jsonReader.TokenType != JsonToken.EndObject) {

																			if (jsonReader.TokenType != JsonToken.PropertyName) {
																				throw new System.IO.IOException ("Expected propertyName!");
																			}

																			string entryId = (string)jsonReader.Value;
																			string value = null;
																			string draftValue = null;
																			try {
																				// start of entry object
																				jsonReader.Read ();
																				if (jsonReader.TokenType != JsonToken.StartObject) {
																					throw new System.IO.IOException ("Expected start of entry object!");
																				}
																				while (jsonReader.Read () && jsonReader.TokenType != JsonToken.EndObject) {

																					if (jsonReader.TokenType != JsonToken.PropertyName) {
																						throw new System.IO.IOException ("Expected propertyName!");
																					}
																					string entryProp = (string)jsonReader.Value;
																					// A missing "v" or "d" leaves that field null, which
																					// CreateOrUpdateEntry stores as NULL; unknown entry
																					// properties are skipped.
																					if (entryProp.Equals ("v")) {
																						value = jsonReader.ReadAsString ();
																					} else if (entryProp.Equals ("d")) {
																						draftValue = jsonReader.ReadAsString ();
																					} else {
																						jsonReader.Skip ();
																					}
																				}
																				langDB.CreateOrUpdateEntry (entryId, value, draftValue);
																				parsedEntries++;
																			} catch (System.IO.IOException ioexc) {
																				ALLog.Debug ("Error 118 - Error parsing entry content. Error: {0}", ioexc, ioexc);
																				// The rethrow is a plain Exception, so the
																				// IOException handlers further out do not catch it;
																				// it travels to the final catch and the method
																				// returns false.
																				throw new Exception("Error 118 - Error parsing entry content. Error: {0}", ioexc);
																			}
																		}
																		langDB.CommitTransaction ();
																		} catch {
																			langDB.RollbackTransaction ();
																			throw;
																		}
																	}
																} catch (System.IO.IOException ioexc) {
																	ALLog.Debug ("Error 119 - Error parsing entries. Error: {0}", ioexc, ioexc);
																	throw new Exception("Error 119 - Error parsing entries. Error: {0}", ioexc);
																}
																ALLog.Verbose ("Entries parsed so far: {0}", parsedEntries);
															}
															else {
																jsonReader.Skip ();
															}
														}
														else {
															jsonReader.Skip ();
														}
													}
													} catch (System.IO.IOException io) {
														ALLog.Debug ("Error 120 - Error parsing groups. Error: {0}", io, io);
														throw new Exception("Error 120 - Error parsing groups.", io);
													}
												}
												// Runs once all of a language's groups are
												// processed, including when every group was skipped
												// as current.
												PersistDatabaseForLanguage (lang);
											}
										} catch (System.IO.IOException ioexc) {
											ALLog.Debug ("Error 121 - Error parsing languages. Error: {0}", ioexc, ioexc);
											throw new Exception("Error 121 - Error parsing languages.", ioexc);
										}
										break;
									default:
										jsonReader.Skip ();
										break;
									}
								} else {
									jsonReader.Skip ();
								}

							}
							// When the response changed the base language, this makes sure a
							// database for it exists.
							if (baseLanguageRead) {
								GetDatabaseForLanguage (appInfo.BaseLanguage, true);
							}

						} finally {
							ALLog.Verbose ("Entries parsed in total: {0}", parsedEntries);
						}

						// store AppInfo with eventually new AppVersion
						config.StoreCurrentAppInfo(appInfo);
					}
				}
				return true;
			} catch (Exception e) {
				ALLog.Error ("Error 122 - Error parsing response. Error: {0}", e);
				return false;
			}
		}
	}

	#region SQLite mapping -----------------

	/// <summary>
	/// Wraps one SQLite file. The prepared commands are bound to the current connection, and
	/// transaction holds the write transaction that the insert commands join while it is active.
	/// </summary>
	internal class ALDatabaseSqlite : IALDatabase {

		private string dbPath;

		private System.Data.IDbCommand insertEntryCommand;
		private System.Data.IDbCommand insertGroupCommand;
		private System.Data.IDbCommand queryValueCommand;
		private System.Data.IDbCommand queryEntryCommand;
		private System.Data.IDbCommand queryGroupVersionCommand;

		private System.Data.IDbConnection connection;
		/// <summary>
		/// Set by BeginTransaction, attached to an insert command for each call, and cleared by
		/// CommitTransaction or RollbackTransaction.
		/// </summary>
		private System.Data.IDbTransaction transaction;

		/// <summary>
		/// Creates the two tables if they are missing, inside one transaction; a failure on either
		/// table is logged, and the commit still runs.
		/// </summary>
		internal ALDatabaseSqlite (string dbPath) {
			ALLog.Debug ("Creating new ALDatabaseSqlite (Connection) : {0}", dbPath);
			this.dbPath = dbPath;
			setupConnection ();

			Open ();
			if (connection != null) {
				using (System.Data.IDbTransaction tr = connection.BeginTransaction ()) {
					using (System.Data.IDbCommand command = connection.CreateCommand ()) {
						// key is the primary key, which lets the INSERT OR REPLACE in
						// setupConnection overwrite an existing entry rather than add a duplicate.
						string sql = "CREATE TABLE IF NOT EXISTS entries (key TEXT PRIMARY KEY, value TEXT, draft TEXT)";
						try {
							command.CommandText = sql;
							command.ExecuteNonQuery ();
						} catch (Exception e) {
							ALLog.Error ("Error 134 - Failed to create entries table. Error: {0}", e.Message, e);
						}
						sql = "CREATE TABLE IF NOT EXISTS groups (name TEXT PRIMARY KEY, version INTEGER)";
						try {
							command.CommandText = sql;
							command.ExecuteNonQuery ();
						} catch (Exception e) {
							ALLog.Error ("Error 135 - Failed to create groups table. Error: {0}", e.Message, e);
						}
					}

					tr.Commit ();
				}
			} else {
				ALLog.Error ("Error 136 - Database is null");
			}

			Close ();
		}

		/// <summary>
		/// The commands are created from the connection, so any earlier connection and commands are
		/// disposed and all five are rebuilt against the new one.
		/// </summary>
		void setupConnection () {

			// Version=3 selects the SQLite 3 format for the Mono provider; dbPath is inserted as
			// given.
			string connectString = String.Format ("Data Source={0};Version=3;", dbPath);

			if (connection != null) {
				connection.Close ();
				connection.Dispose ();
				connection = null;
			}
			ALLog.Debug ("setupConnection with {0}", connectString);
			connection = new Mono.Data.Sqlite.SqliteConnection (connectString);

			if (insertEntryCommand != null)
				insertEntryCommand.Dispose ();

			insertEntryCommand = connection.CreateCommand ();
			// SQLite table names are case-insensitive, so ENTRIES is the same table as entries;
			// the upsert replaces the row with the same key.
			insertEntryCommand.CommandText = "INSERT OR REPLACE INTO ENTRIES (key, value, draft) VALUES (@KEY, @VALUE, @DRAFT)";
			insertEntryCommand.Prepare ();

			if (insertGroupCommand != null)
				insertGroupCommand.Dispose ();

			insertGroupCommand = connection.CreateCommand ();
			insertGroupCommand.CommandText = "INSERT OR REPLACE INTO GROUPS (name, version) VALUES (@NAME, @VERSION)";
			insertGroupCommand.Prepare ();

			if (queryValueCommand != null)
				queryValueCommand.Dispose ();

			queryValueCommand = connection.CreateCommand ();
			queryValueCommand.CommandText = "SELECT value FROM entries WHERE key=@KEY";
			queryValueCommand.Prepare ();

			if (queryEntryCommand != null)
				queryEntryCommand.Dispose ();

			queryEntryCommand = connection.CreateCommand ();
			queryEntryCommand.CommandText = "SELECT value,draft FROM entries WHERE key=@KEY";
			queryEntryCommand.Prepare ();

			if (queryGroupVersionCommand != null)
				queryGroupVersionCommand.Dispose ();

			queryGroupVersionCommand = connection.CreateCommand ();
			queryGroupVersionCommand.CommandText = "SELECT version FROM groups WHERE name=@NAME";
			queryGroupVersionCommand.Prepare ();
		}

		/// <summary>
		/// Parameters accumulate on the command, so every caller clears them in a finally block
		/// before the shared prepared command is reused.
		/// </summary>
		void addParam (System.Data.IDbCommand cmd, string name, object value) {
			System.Data.IDbDataParameter param = cmd.CreateParameter ();
			param.ParameterName = name;
			param.Value = value;
			cmd.Parameters.Add (param);
		}

		/// <summary>
		/// Returns null when the connection cannot be opened; otherwise it returns the keys read,
		/// leaving out empty ones, and after a read error only those read before it.
		/// </summary>
		public string [] GetEntryIDList () {

			// A fresh command is made for each call and disposed on both the early-return path and
			// in the finally block.
			System.Data.IDbCommand cmd = connection.CreateCommand ();
			cmd.CommandText = "SELECT key FROM entries";
			cmd.Prepare ();

			List<string> output = new List<string>();

			Open ();
			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error - Database not open (GetEntryIDList).");

				cmd.Dispose ();
				return null;
			}
			bool reading = false;
			try {
				using (System.Data.IDataReader r = cmd.ExecuteReader ()) {

					reading = r.Read ();
					while (reading) {
						if (reading) {
							int id = r.GetOrdinal ("key");
							string result = r.GetString (id);
							if (!string.IsNullOrEmpty (result))
								output.Add (result);
						}
						reading = r.Read ();
					}
				}
			} catch (Exception e) {
				ALLog.Error ("Error - Failed to get entryID. Error: {0}", e.Message, e);
			} finally {
				cmd.Dispose ();
				Close ();
			}
			return output.ToArray ();
		}

		/// <summary>
		/// Same pattern as GetEntryIDList, applied to the names in the groups table.
		/// </summary>
		public string [] GetGroupNameList () {

			System.Data.IDbCommand cmd = connection.CreateCommand ();
			cmd.CommandText = "SELECT name FROM groups";
			cmd.Prepare ();

			List<string> output = new List<string> ();

			Open ();
			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error - Database not open (GetGroupNameList).");
				cmd.Dispose ();
				return null;
			}
			bool reading = false;
			try {
				using (System.Data.IDataReader r = cmd.ExecuteReader ()) {

					reading = r.Read ();
					while (reading) {
						if (reading) {
							int id = r.GetOrdinal ("name");
							string result = r.GetString (id);
							if (!string.IsNullOrEmpty (result))
								output.Add (result);
						}
						reading = r.Read ();
					}
				}
			} catch (Exception e) {
				ALLog.Error ("Error - Failed to get entryID. Error: {0}", e.Message, e);
			} finally {
				cmd.Dispose ();
				Close ();
			}
			return output.ToArray ();
		}

		/// <summary>
		/// Does not open the connection itself, so it relies on BeginTransaction having opened it.
		/// Null or empty value and draft are stored as NULL, which the readers turn back into empty
		/// strings.
		/// </summary>
		public void CreateOrUpdateEntry (string key, string value, string draft) {
			if (transaction != null)
				insertEntryCommand.Transaction = transaction;

			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error 136 - Database not open (createOrUpdateEntry).");
				return;
			}
			if (key == null) {
				ALLog.Error ("Error 137 - Empty key (createOrUpdateEntry).");
				return;
			}

			// Parameters are added for each call and cleared in the finally, because the prepared
			// command is shared by every write.
			addParam (insertEntryCommand, "@KEY", key);
			if (value != null && value.Length > 0)
				addParam (insertEntryCommand, "@VALUE", value);
			else
				addParam (insertEntryCommand, "@VALUE", null);

			if (draft != null && draft.Length > 0)
				addParam (insertEntryCommand, "@DRAFT", draft);
			else
				addParam (insertEntryCommand, "@DRAFT", null);

			try {
				insertEntryCommand.ExecuteNonQuery ();
			} catch (Exception e) {
				ALLog.Error ("Error 146 - Failed to add entry. Error: {0}", e.Message, e);
			} finally {
				insertEntryCommand.Parameters.Clear ();

				// Detaching the transaction after each call keeps a later write from pointing at a
				// transaction that has been committed and disposed.
				insertEntryCommand.Transaction = null;
			}
		}

		/// <summary>
		/// Same contract as CreateOrUpdateEntry: the connection must already be open, and the row
		/// is upserted by name.
		/// </summary>
		public void CreateOrUpdateGroup (string name, int version) {
			if (transaction != null)
				insertGroupCommand.Transaction = transaction;

			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error 147 - Database not open (createOrUpdateEntry).");
				return;
			}
			if (name == null) {
				ALLog.Error ("Error 148 - Empty name (createOrUpdateGroup).");
				return;
			}

			addParam (insertGroupCommand, "@NAME", name);
			addParam (insertGroupCommand, "@VERSION", version);

			try {
				insertGroupCommand.ExecuteNonQuery ();
			} catch (Exception e) {
				ALLog.Error ("Error 149 - Failed to add group. Error: {0}", e.Message);
			} finally {
				insertGroupCommand.Parameters.Clear ();

				insertGroupCommand.Transaction = null;
			}
		}

		/// <summary>
		/// null means no row, a closed connection or a read error; an empty string means the row
		/// exists but its value is NULL or empty.
		/// </summary>
		public string EntryValueForKey (string key) {

			string value = null;

			Open ();
			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error 151 - Database not open (entryValueForKey).");
				return null;
			}

			bool readEntry = false;
			try {
				addParam (queryValueCommand, "@KEY", key);
				using (System.Data.IDataReader r = queryValueCommand.ExecuteReader ()) {

					readEntry = r.Read ();
					if (readEntry) {
						int id = r.GetOrdinal ("value");
						value = r.IsDBNull (id) ? string.Empty : r.GetString (id);

					}
				}
			} catch (Exception e) {
				ALLog.Error ("Error 152 - Failed to get value. Error: {0}", e.Message, e);
			} finally {
				// Covers a row that was found but whose value could not be read: it still reports
				// the key as present by returning an empty string.
				if (readEntry && value == null)
					value = string.Empty;
				
				queryValueCommand.Parameters.Clear ();

				Close ();
			}
			return value;
		}

		/// <summary>
		/// Returns -1 for a closed connection, a missing group, a NULL version or a read error.
		/// </summary>
		public int GetGroupVersion (string groupName) {

			Open ();
			int version = -1;
			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error 153 - Database not open (getGroupVersion).");
				return version;
			}

			try {
				addParam (queryGroupVersionCommand, "@NAME", groupName);
				using (System.Data.IDataReader r = queryGroupVersionCommand.ExecuteReader ()) {

					if (r.Read ()) {
						int id = r.GetOrdinal ("version");
						version = r.IsDBNull (id) ? version : r.GetInt32 (id);
					}
				}
			} catch (Exception e) {
				ALLog.Error ("Error 154 - Failed to get group version. Error: {0}", e.Message);
			} finally {
				queryGroupVersionCommand.Parameters.Clear ();
				
				Close ();
			}
			return version;
		}

		/// <summary>
		/// Builds an entry only when a row exists; NULL columns become empty strings, and a missing
		/// row or an error returns null.
		/// </summary>
		public ALLanguageEntry EntryForKey (string key) {
		
			ALLanguageEntry entry = null;

			Open ();
			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error 150 - Database not open (entryForKey).");
				return null;
			}

			try {
				addParam (queryEntryCommand, "@KEY", key);
				using (System.Data.IDataReader r = queryEntryCommand.ExecuteReader ()) {
					bool readEntry = r.Read ();
					if (readEntry) {
						int id = r.GetOrdinal ("value");
						string value = r.IsDBNull (id) ? string.Empty : r.GetString (id);
						id = r.GetOrdinal ("draft");
						string draft = r.IsDBNull (id) ? string.Empty : r.GetString (id);
						entry = new ALLanguageEntry (key, value, draft);
					}
				}
			} catch (Exception e) {
				ALLog.Error ("Error 151 - Failed to get entry for key {0} Error: {1}", key, e, e);
			} finally {
				queryEntryCommand.Parameters.Clear ();

				Close ();
			}
			return entry;

		}

		/// <summary>
		/// Opens the connection if needed; if BEGIN fails, transaction stays null, and the
		/// following inserts run without a transaction.
		/// </summary>
		public void BeginTransaction () {
			ALLog.Debug ("BeginTransaction");
			if (connection == null) {
				ALLog.Error ("Error 137 - Database not open (beginTransaction).");
				return;
			}
			if (connection.State != System.Data.ConnectionState.Open )
				connection.Open ();
				
			try {
				transaction = connection.BeginTransaction ();
			} catch (Exception e) {
				ALLog.Error ("Error 138 - Could not BEGIN transaction. Error: {0}", e.Message, e);
			}
		}

		/// <summary>
		/// After the commit, the transaction is disposed and the connection closed, so the next
		/// read goes through Open again.
		/// </summary>
		public void CommitTransaction () {
			ALLog.Debug ("CommitTransaction");

			if (connection == null) {
				ALLog.Error ("Error 143 - Database not open (commitTransaction).");
				return;
			}

			try {
				transaction?.Commit ();
			} catch (Exception e) {
				transaction.Rollback ();
				ALLog.Error ("Error 145 - Could not COMMIT transaction. Error: {0}", e.Message, e);
			} finally {
				transaction?.Dispose ();
				transaction = null;
				connection.Close ();
			}
		}

		/// <summary>
		/// Ends the group write that parseResponse abandoned: it undoes the uncommitted rows,
		/// clears the transaction and closes the connection.
		/// </summary>
		public void RollbackTransaction () {
			ALLog.Debug ("RollbackTransaction");
			transaction?.Rollback ();
			transaction?.Dispose ();
			transaction = null;
			connection.Close ();
		}

		/// <summary>
		/// Does nothing when the connection is already open; an exception from opening is logged
		/// and thrown again to the caller.
		/// </summary>
		public void Open () {
			if (connection == null) {
				ALLog.Error ("Error - Database Connection not Found!");
				return;
			}
			if (connection.State == System.Data.ConnectionState.Open)
			{
				ALLog.Debug ("Connection already open!");
				return;
			}
			try {
				connection.Open ();
			} catch (Exception e) {
				ALLog.Error ("Error 156 - Failed to open/create database. Please make sure you executed 'Zallezo->Initialize->For Sqlite DB' in the editor. Error: {0}, connection state : {1}", e.Message, connection.State, e);
				throw e;
			}
			if (connection.State != System.Data.ConnectionState.Open) {
				ALLog.Error ("Error 157 - Database not open (open).");
				return;
			}
		}

		public void Close () {
		}
	}

	#endregion


	#region type mapping -------------------------
	/// <summary>
	/// Pairs a key with an optional rectangle. value is left out of JSON serialization, and the
	/// coordinates stay -1 when the two-argument constructor is used.
	/// </summary>
	internal class ALStringPosition {
		public string key;
		[JsonIgnore]
		public string value;
		public int x = -1;
		public int y = -1;
		public int width = -1;
		public int height = -1;

		public ALStringPosition (string key, string value, int x, int y, int width, int height) {
			this.key = key;
			this.value = value;
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public ALStringPosition (string key, string value = null) {
			this.key = key;
			this.value = value;
		}

		/// <summary>
		/// Returns false only when the rectangle reaches past the given box on all four sides.
		/// Example: x 0, y 0, width 100, height 50 with arguments (10, 10, 90, 40) give 0&lt;10,
		/// 100&gt;90, 0&lt;10 and 50&gt;40, so false; with xs 0 it returns true.
		/// </summary>
		internal bool IsWithinBounds (int xs, int ys, int xm, int ym) {
			int l = this.x;
			int r = this.x + this.width;
			int u = this.y;
			int d = this.y + this.height;

			if(l < xs && r > xm && u < ys && d > ym) {
				return false;
			}
			return true;
			
		}

		/// <summary>
		/// One field per line, prefixed with the runtime type name; value is included here even
		/// though JSON skips it.
		/// </summary>
		public override string ToString() {

			string toString  = this.GetType().Name + Environment.NewLine +
				"key : " + key + Environment.NewLine +
				"value : " + value + Environment.NewLine +
				"x : " + x + Environment.NewLine +
				"y : " + y + Environment.NewLine +
				"width : " + width + Environment.NewLine +
				"height : " + height;

			return toString;
		}
	}
	#endregion
}
