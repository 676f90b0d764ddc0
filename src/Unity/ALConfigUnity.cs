/*
 * Builds the Unity configuration from a key/value settings dictionary and serves the platform
 * helpers the rest of the library asks for through IALConfig. The constructor copies recognized
 * keys into an ALSettings object, sets the data and settings paths, and picks either the in-memory
 * or the SQLite archive and database factory. Device util and log printer are created lazily on
 * first access. Delegates are kept per delegate type; one of them runs the PlayerPrefs writes that
 * store app info, while loading app info reads PlayerPrefs directly.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


namespace BranoVex.Unity
{
    /// <summary>
    /// Settings, archive and database factory are fixed at construction; only delegates can change
    /// afterwards.
    /// </summary>
    class ALConfigUnity : IALConfig
    {
        /// <summary>
        /// Static, so a single log printer is shared by every instance once the first ALLogPrinter
        /// access creates it.
        /// </summary>
        internal static IALLogPrinter alLogPrinter = null;



        /// <summary>
        /// PlayerPrefs keys under which each app info field is stored; changing one orphans values
        /// already saved under the old key.
        /// </summary>
        private const string APPINFO_KEY_APISECRET = "AL1";
        private const string APPINFO_KEY_ID = "AL2";
        private const string APPINFO_KEY_BASELANGUAGE = "AL3";
        private const string APPINFO_KEY_VERSION = "AL4";
        private const string APPINFO_KEY_COLLECTMISSING = "AL5";
        private const string APPINFO_KEY_DRAFTMODE = "AL6";
        private const string APPINFO_KEY_LAST_MAU = "AL7";
        private const string APPINFO_KEY_LANGUAGE = "AL8";
        private const string APPINFO_KEY_FIRSTSUCCESS = "AL9";
        private const string APPINFO_KEY_DRAFTMODEACTIVE = "AL10";

        private ALSettings settings = new ALSettings();

        private IALDeviceUtil deviceUtil;

        private IALArchive archive;

        private IALDBFactory aldbFactory;


        /// <summary>
        /// One registered delegate per delegate type, keyed by typeof(T) in SetDelegate.
        /// </summary>
        Dictionary<Type, object> delegates = new Dictionary<Type, object>();

        public ALConfigUnity(Dictionary<string, string> settingsDict)
        {

            // Unknown keys fall through to default and are ignored; if a key repeats, its later
            // value wins.
            foreach (KeyValuePair<string, string> kvp in settingsDict)
            {
                switch (kvp.Key)
                {
                    case "ZallezoHost":
                        settings.Host = kvp.Value;
                        break;
                    case "ZallezoLogLevel":

                        settings.LogLevel = kvp.Value;
                        break;
                    case "ZallezoSettingsFilename":
                        settings.SettingsFileName = kvp.Value;
                        break;
                    case "ZallezoUpdateGroups":
                        // "a, b" becomes ["a", "b"]; a new list replaces any earlier groups.
                        string[] parts = kvp.Value.Split(',');
                        if (parts.Length > 0)
                        {
                            this.settings.UpdateGroups = new List<String>();
                            foreach (string p in parts)
                            {
                                this.settings.UpdateGroups.Add(p.Trim());
                            }
                        }

                        break;
                    case "ZallezoUpdateLanguages":
                        string[] languageParts = kvp.Value.Split(',');
                        if (languageParts.Length > 0)
                        {
                            this.settings.UpdateLanguages = new List<String>();
                            foreach (string p in languageParts)
                            {
                                // Each language code is passed through the device util, created on
                                // demand by the interface property, before it is stored.
                                this.settings.UpdateLanguages.Add(((IALConfig)this).ALDeviceUtil.GetZallezoIsoFormat(p.Trim()));
                            }
                        }

                        break;
                    case "ZallezoTimeoutIntervalForRequest":
                        try
                        {
                            // A non-numeric value is logged and the timeout keeps its previous
                            // value.
                            this.settings.TimeOutForRequest = Int32.Parse(kvp.Value);
                        }
                        catch (Exception e)
                        {
                            ALLog.Error("Could not parse settings value!");
                            ALLog.Debug("Error : {0}", e);
                        }
                        break;
                    case "ZallezoUseMemDB":
                        // Only the exact, case-sensitive string "true" enables the memory
                        // database.
                        if (kvp.Value.Equals("true"))
                        {
                            this.settings.UseMemDB = true;
                        }
                        else
                        {
                            this.settings.UseMemDB = false;
                        }
                        break;
                    default:
                        break;
                }

            }
            // The paths come from Unity and are set after the loop, so they are not taken from the
            // dictionary.
            settings.DataPath = Application.persistentDataPath;
            settings.SettingsFilePath = Application.streamingAssetsPath;

            // The memory variants are used on WebGL or when requested; the flag is already final
            // here because the loop has finished.
            if (Application.platform == RuntimePlatform.WebGLPlayer || settings.UseMemDB )
            {
                ALLog.Info("Using In-Memory DB.");
                this.archive = new ALArchiveUnityMemDB();
                this.aldbFactory = new ALDBFactoryMem();

            }
            else
            {
                ALLog.Info("Using Sqlite DB.");
				this.archive = new ALArchiveUnity();
                this.aldbFactory = new ALDBFactorySQLite();
            }

        }


        IALDeviceUtil IALConfig.ALDeviceUtil
        {
            get
            {
                // Created on first use, which may happen during the constructor's language
                // parsing.
                if (this.deviceUtil == null)
                {
                    this.deviceUtil = new ALDeviceUtilUnity();
                }
                return this.deviceUtil;
            }
        }

        IALArchive IALConfig.ALArchive
        {
            get
            {
                return archive;
            }
        }

        IALDBFactory IALConfig.ALDBFactory
        {
            get
            {
                return aldbFactory;

            }

        }



        IALLogPrinter IALConfig.ALLogPrinter
        {
            get
            {
                if (alLogPrinter == null)
                {
                    alLogPrinter = new ALLogPrinterUnity();
                }
                return alLogPrinter;
            }

        }



        ALSettings IALConfig.Settings
        {
            get
            {

                return this.settings;

            }

        }






        /// <summary>
        /// Gets a delegation object for a specific kind of function
        /// </summary>
        /// <typeparam name="T">the type of the function of the requested delegate</typeparam>
        /// <returns>a delegate instance for the given type of function, or null if none is registered</returns>
        T IALConfig.GetDelegate<T>()
        {
            Type t = typeof(T);
            // Non-delegate type arguments are rejected at runtime with an exception.
            if (!t.IsSubclassOf(typeof(Delegate)))
            {
                throw new System.InvalidOperationException(typeof(T).Name + " is not a delegate type");
            }

            object retVal = null;
            // Missing types leave retVal null, so the method returns default(T).
            delegates.TryGetValue(t, out retVal);


            if (retVal != null)
            {
                // The stored object was registered under this same type T by SetDelegate.
                return (T)Convert.ChangeType(retVal, t);
            }
            return default(T);
        }

        void IALConfig.SetDelegate<T>(T delegateImpl)
        {
            Type t = typeof(T);
            if (!t.IsSubclassOf(typeof(Delegate)))
            {
                throw new System.InvalidOperationException(t.Name + " is not a delegate type");
            }
            // Replaces any earlier delegate of the same type; passing null makes GetDelegate
            // return default.
            delegates[t] = delegateImpl;

        }



        ALAppInfo IALConfig.LoadCurrentAppInfo(ALAppInfo info)
        {

            if (info == null)
            {
                info = new ALAppInfo();
            }
            // PlayerPrefs.GetString returns an empty string when the key is absent.
            string checkAppId = PlayerPrefs.GetString(APPINFO_KEY_ID);

            // When the caller's app ID differs from the stored one, stored values belong to
            // another app, so info is returned without changes.
            if (!string.IsNullOrEmpty(info.AppId) && !info.AppId.Equals(checkAppId))
            {

                ALLog.Warn("Locally stored app ID does not match settingsFile app ID, ignoring stored info. Stored: {0}. Settings: {1}", checkAppId, info.AppId);
                return info;

            }
            // Absent keys read as the PlayerPrefs defaults, empty string or 0, and overwrite the
            // caller's fields.
            info.ApiSecret = PlayerPrefs.GetString(APPINFO_KEY_APISECRET);
            info.AppId = checkAppId;
            info.BaseLanguage = PlayerPrefs.GetString(APPINFO_KEY_BASELANGUAGE);
            info.AppVersion = PlayerPrefs.GetInt(APPINFO_KEY_VERSION);
            info.CollectMissingEnabled = PlayerPrefs.GetInt(APPINFO_KEY_COLLECTMISSING) == 1;
            info.DraftModeEnabled = PlayerPrefs.GetInt(APPINFO_KEY_DRAFTMODE) == 1;
            info.ChosenLanguage = PlayerPrefs.GetString(APPINFO_KEY_LANGUAGE);
            try
            {
                // LastMAU is kept as a string because PlayerPrefs has no 64-bit integer setter.
                String lastMAU = PlayerPrefs.GetString(APPINFO_KEY_LAST_MAU);
                if (!string.IsNullOrEmpty(lastMAU))
                {
                    // An unparseable value is logged below and LastMAU keeps its prior value.
                    info.LastMAU = Int64.Parse(lastMAU);
                }
            }
            catch (Exception e)
            {
                ALLog.Error("Could not parse app info value!");
                ALLog.Debug("Error : {0} for value {1}", e, PlayerPrefs.GetString(APPINFO_KEY_LAST_MAU));
            }
            info.FirstSuccesfulLocalizeCall = PlayerPrefs.GetInt(APPINFO_KEY_FIRSTSUCCESS, 0) == 1;
            info.DraftModeActive = PlayerPrefs.GetInt(APPINFO_KEY_DRAFTMODEACTIVE, 0) == 1;
            ALLog.Debug("ALConfig LoadAppInfo result " + info.ToString());
            return info;

        }

        void IALConfig.StoreCurrentAppInfo(ALAppInfo info)
        {
            ALLog.Debug("StoreCurrentAppInfo called{0}{1}", Environment.NewLine, info);
            if (info == null)
            {
                ALLog.Error("StoreCurrentAppInfo called with null object!");
                return;
            }


            // PlayerPrefs is a Unity API meant for the main thread, so the writes are wrapped and
            // handed to the main thread delegate.
            System.Action action = () => {
                PlayerPrefs.SetString(APPINFO_KEY_APISECRET, info.ApiSecret);
                PlayerPrefs.SetString(APPINFO_KEY_ID, info.AppId);
                PlayerPrefs.SetString(APPINFO_KEY_BASELANGUAGE, info.BaseLanguage);
                PlayerPrefs.SetInt(APPINFO_KEY_VERSION, info.AppVersion);
                PlayerPrefs.SetInt(APPINFO_KEY_COLLECTMISSING, (info.CollectMissingEnabled) ? 1 : 0);
                PlayerPrefs.SetInt(APPINFO_KEY_DRAFTMODE, (info.DraftModeEnabled) ? 1 : 0);


                // Language, LastMAU and first-success are written only when set, so once stored
                // they are not cleared by this method.
                if (info.ChosenLanguage != null)
                    PlayerPrefs.SetString(APPINFO_KEY_LANGUAGE, info.ChosenLanguage);

                if (info.LastMAU > 0)
                    PlayerPrefs.SetString(APPINFO_KEY_LAST_MAU, info.LastMAU.ToString());

                if (info.FirstSuccesfulLocalizeCall)
                    PlayerPrefs.SetInt(APPINFO_KEY_FIRSTSUCCESS, (info.FirstSuccesfulLocalizeCall) ? 1 : 0);

                PlayerPrefs.SetInt(APPINFO_KEY_DRAFTMODEACTIVE, (info.DraftModeActive) ? 1 : 0);
            };

            // If no ExecuteOnMainthreadDelegateType is registered, the action is not run and
            // nothing is stored.
            ExecuteOnMainThread(action);

        }

        /// <summary>
        /// Holds a value with a flag; IsDone turns true on the first Value assignment, even if the
        /// value assigned is default(T).
        /// </summary>
        internal class RetVal<T>
        {
            T _value;
            bool _isDone;

            public RetVal()
            {

            }
            public T Value
            {
                get
                {
                    return this._value;
                }
                set
                {
                    this._value = value;
                    this._isDone = true;
                }
            }

            public bool IsDone
            {
                get
                {
                    return this._isDone;
                }
            }
        }

        /// <summary>
        /// Delegate type under which the main thread runner is registered through SetDelegate.
        /// </summary>
        internal delegate void ExecuteOnMainthreadDelegateType(System.Action function);

        /// <summary>
        /// Runs the action through the registered main thread delegate
        /// </summary>
        /// <param name="action">the action to run</param>
        /// <returns>true if a main thread delegate was registered</returns>
        private bool ExecuteOnMainThread(System.Action action)
        {
            // Looked up on each call, so a delegate registered later is still used.
            ExecuteOnMainthreadDelegateType executeOnMainThread = ((IALConfig)this).GetDelegate<ExecuteOnMainthreadDelegateType>();
            if (executeOnMainThread != null)
            {
                executeOnMainThread(action);
                return true;
            }
            return false;
        }

    }
}
