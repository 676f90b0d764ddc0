using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using BranoVex.Unity;

namespace BranoVex
{
	/// <summary>
	/// The SDK's entry point: starts the config and the database, and gives each string in the player's language.
	/// </summary>
	public static class Zallezo
	{
		private static IALConfig config;
		private static ALDatabase database;

		/// <summary>
		/// Starts the SDK with the given settings (ZallezoHost, ZallezoLogLevel, ZallezoSettingsFilename, ZallezoUpdateGroups,
		/// ZallezoUpdateLanguages, ZallezoTimeoutIntervalForRequest, ZallezoUseMemDB)
		/// </summary>
		public static void Init(Dictionary<string, string> settings)
		{
			config = new ALConfigUnity(settings);
			ALLog.Loglevel = ALLog.Level.Get(config.Settings.LogLevel);
			ALLog.Printer = config.ALLogPrinter;
			config.SetDelegate<ALConfigUnity.ExecuteOnMainthreadDelegateType>(action => action());
			database = new ALDatabase(config);
		}

		public static string GetString(string key, string defaultValue)
		{
			if (!IsInitialized())
			{
				return defaultValue;
			}

			List<string> languages = new List<string>();
			if (!string.IsNullOrEmpty(database.AppInfo.ChosenLanguage))
			{
				languages.Add(database.AppInfo.ChosenLanguage);
			}
			else
			{
				languages.Add(config.ALDeviceUtil.DeviceLanguageLong);
				languages.Add(config.ALDeviceUtil.GetShortLang(config.ALDeviceUtil.DeviceLanguageLong));
			}
			languages.Add(database.AppInfo.BaseLanguage);

			foreach (string language in languages)
			{
				string value = database.ValueWithKey(key, language);
				if (!string.IsNullOrEmpty(value))
				{
					return value;
				}
			}
			return defaultValue;
		}

		public static string GetQuantityString(string key, int quantity, string defaultValue)
		{
			if (!IsInitialized())
			{
				return defaultValue;
			}
			string language = string.IsNullOrEmpty(database.AppInfo.ChosenLanguage) ? config.ALDeviceUtil.DeviceLanguageLong : database.AppInfo.ChosenLanguage;
			return GetString(ALPluralUtil.KeyForQuantity(key, quantity, language), defaultValue);
		}

		/// <summary>
		/// Chooses the language of all strings, kept across launches, and translates every AutoTranslate again
		/// </summary>
		/// <returns>false if there is no database for the language</returns>
		public static bool SetLanguage(string language)
		{
			if (!IsInitialized())
			{
				return false;
			}
			language = config.ALDeviceUtil.GetZallezoIsoFormat(language);
			if (!database.IsLanguageSupported(language))
			{
				return false;
			}
			database.AppInfo.ChosenLanguage = language;
			config.StoreCurrentAppInfo(database.AppInfo);
			AutoTranslate.TriggerTranslateAll(Resources.FindObjectsOfTypeAll<AutoTranslate>());
			return true;
		}

		/// <summary>
		/// Fetches newer strings from the Zallezo server (ZallezoHost) and translates every AutoTranslate again
		/// </summary>
		/// <returns>false if the request or its answer failed; the strings are then unchanged</returns>
		public static bool Update()
		{
			if (!IsInitialized())
			{
				return false;
			}
			ALSettings settings = config.Settings;
			List<string> query = new List<string>();
			if (settings.UpdateLanguages != null)
			{
				query.Add("languages=" + Uri.EscapeDataString(string.Join(",", settings.UpdateLanguages)));
			}
			if (settings.UpdateGroups != null)
			{
				query.Add("groups=" + Uri.EscapeDataString(string.Join(",", settings.UpdateGroups)));
			}
			string url = settings.Host + "/" + database.AppInfo.AppId + (query.Count > 0 ? "?" + string.Join("&", query) : "");

			try
			{
				using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(settings.TimeOutForRequest) })
				using (HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult())
				{
					response.EnsureSuccessStatusCode();
					if (!database.parseResponse(response.Content.ReadAsStream(), config))
					{
						return false;
					}
				}
			}
			catch (Exception e)
			{
				ALLog.Error("Update from {0} failed: {1}", url, e.Message);
				return false;
			}
			AutoTranslate.TriggerTranslateAll(Resources.FindObjectsOfTypeAll<AutoTranslate>());
			return true;
		}

		private static bool IsInitialized()
		{
			if (config == null)
			{
				Init(new Dictionary<string, string>());
			}
			return database.initialized;
		}
	}
}
