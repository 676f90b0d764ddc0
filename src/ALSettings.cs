/*
 * Holds configuration values whose getters substitute defaults while a field is unset or null: a
 * host, log level "I", a settings file name and a 20000 request timeout. The update lists, the
 * paths and UseMemDB have no substituted default.
 */
using System;
using System.Collections.Generic;

namespace BranoVex
{
	internal class ALSettings
	{
		private String host;
		private String logLevel;
		private String settingsFileName;
		
		private List<string> updateGroups;
		private List<string> updateLanguages;

		/// <summary>
		/// -1 marks the timeout as unset; the getter maps any negative value to 20000, so setting
		/// -5 reads back 20000, while 0 is returned unchanged.
		/// </summary>
		private int timeOutForRequest = -1;
		
		private string dataPath;
		private string settingsFilePath;
		
		private bool useMemDB;
		
		internal String Host{
			get{
				return host ?? "https://sdkapicdn.example";
			}
			set{
				host = value;
			}
		}
		
		internal String LogLevel{
			get{
				return logLevel ?? "I";
			}
			set{
				logLevel = value;
			}
		}
		
		internal String SettingsFileName{
			get{
				return settingsFileName ?? "zallezo_settings.zallezo";
			}
			set{
				settingsFileName = value;
			}
		}
		
		internal List<string> UpdateGroups{
			get{
				// The stored list itself is returned, so callers that change it change these
				// settings.
				return updateGroups;
			}
			set{
				updateGroups = value;
			}
		}
		
		internal List<string> UpdateLanguages{
			get{
				return updateLanguages;
			}
			set{
				updateLanguages = value;
			}
		}
		
		internal string DataPath{
			get{
				return dataPath;
			}
			set{
				dataPath = value;
			}
		}
		
		internal string SettingsFilePath{
			get{
				return settingsFilePath;
			}
			set{
				settingsFilePath = value;
			}
		}
		
		internal int TimeOutForRequest{
			get{
				return timeOutForRequest >= 0 ? timeOutForRequest : 20000;
			}
			set{
				timeOutForRequest = value;
			}
		}

		internal bool UseMemDB
		{
			get
			{
				return this.useMemDB;
			}
			set
			{
				this.useMemDB = value;
			}
		}
	}
}
