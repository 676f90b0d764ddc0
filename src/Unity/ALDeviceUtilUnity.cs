/*
 * Collects Unity device, application and language details and exposes them as settable string
 * properties that implement IALDeviceUtil. The constructor first derives the current language from
 * Unity's SystemLanguage through a fixed table of ISO codes. It then takes a one-time snapshot of
 * the device model, OS, platform, bundle data, identifier, locale and resolution. Screen width and
 * height are not stored; they are read from the main camera on every access. Helper methods turn
 * language tags into short or region-qualified forms and compute a lowercase hex HMAC-SHA256 of a
 * message.
 */
using System;
using System.Collections.Generic;

using UnityEngine;




namespace BranoVex.Unity
{
    class ALDeviceUtilUnity : IALDeviceUtil
    {

        /// <summary>
        /// Maps Unity SystemLanguage values to two-letter ISO codes, with script subtags for
        /// simplified and traditional Chinese. Any language missing from this table, such as
        /// Unknown, resolves to null in getISOFromUnity.
        /// </summary>
        private static readonly Dictionary<SystemLanguage, String> unityLanguages =
            new Dictionary<SystemLanguage, String>() {
			{SystemLanguage.Afrikaans, "af"},
			{SystemLanguage.Arabic,"ar"},
			{SystemLanguage.Basque,"eu"},
			{SystemLanguage.Belarusian,"be"},
			{SystemLanguage.Bulgarian,"bg"},
			{SystemLanguage.Catalan,"ca"},
			{SystemLanguage.Chinese, "zh"},
			{SystemLanguage.ChineseSimplified, "zh-Hans"}, 
			{SystemLanguage.ChineseTraditional, "zh-Hant"}, 
			{SystemLanguage.Czech, "cs"},
			{SystemLanguage.Danish, "da"},
			{SystemLanguage.Dutch, "nl"},
			{SystemLanguage.English, "en"},
			{SystemLanguage.Estonian, "et"},
			{SystemLanguage.Faroese, "fo"},
			{SystemLanguage.Finnish, "fi"},
			{SystemLanguage.French, "fr"},
			{SystemLanguage.German, "de"},
			{SystemLanguage.Greek, "el"},
			{SystemLanguage.Hebrew, "he"},
			{SystemLanguage.Hungarian, "hu"},
			{SystemLanguage.Icelandic, "is"},
			{SystemLanguage.Indonesian, "id"},
			{SystemLanguage.Italian, "it"},
			{SystemLanguage.Japanese, "ja"},
			{SystemLanguage.Korean, "ko"},
			{SystemLanguage.Latvian, "lv"},
			{SystemLanguage.Lithuanian, "lt"},
			{SystemLanguage.Norwegian, "no"},
			{SystemLanguage.Polish, "pl"},
			{SystemLanguage.Portuguese, "pt"},
			{SystemLanguage.Romanian, "ro"},
			{SystemLanguage.Russian, "ru"},
			{SystemLanguage.SerboCroatian, "sr"},
			{SystemLanguage.Slovak, "sk"},
			{SystemLanguage.Slovenian, "sl"},
			{SystemLanguage.Spanish, "es"},
			{SystemLanguage.Swedish, "sv"},
			{SystemLanguage.Thai, "th"},
			{SystemLanguage.Turkish, "tr"},
			{SystemLanguage.Ukrainian, "uk"},
			{SystemLanguage.Vietnamese, "vi"}
        };

        private string deviceModel;
        private string genuine;
        private string platform;
        private string operatingSystem;
        private string deviceName;
        private string bundleIdentifier;
        private string bundleVersion;
        private string did;
        private string deviceLocale;
        private string resolution;

        /// <summary>
        /// Read once when the instance is created, so DebugMode never changes during the instance's
        /// lifetime.
        /// </summary>
        bool isDebugBuild = UnityEngine.Debug.isDebugBuild;

        /// <summary>
        /// Holds the short form of the language, at most two characters unless it is null, as cut
        /// down by UpdateCurrentLanguage.
        /// </summary>
        string _deviceLanguage;
        /// <summary>
        /// Holds the full, untruncated language code passed to or derived by UpdateCurrentLanguage.
        /// </summary>
        string _deviceLanguageLong;

        internal ALDeviceUtilUnity()
        {
            // Fills DeviceLanguage and DeviceLanguageLong from the system language. The static
            // table is already initialized at this point, so the lookup works during construction.
            this.UpdateCurrentLanguage();


            // Joins the deviceType enum name and the model string with a slash.
            this.deviceModel = UnityEngine.SystemInfo.deviceType + "/" + UnityEngine.SystemInfo.deviceModel;
            this.deviceName = UnityEngine.SystemInfo.deviceName;
            this.operatingSystem = "Unity " + UnityEngine.SystemInfo.operatingSystem;
            this.platform = "unity " + UnityEngine.Application.unityVersion + " " + UnityEngine.Application.platform.ToString();
            // Stored as the text "YES" or "NO" rather than as a bool, because every field here is
            // a string.
            this.genuine = UnityEngine.Application.genuine ? "YES" : "NO";
            this.bundleIdentifier = UnityEngine.Application.identifier;
            this.bundleVersion = UnityEngine.Application.version;
            this.did = UnityEngine.SystemInfo.deviceUniqueIdentifier;

            // Stores the enum name of the system language, such as "German", not its ISO code.
            // This differs from DeviceLanguage, which holds "de".
            this.deviceLocale = UnityEngine.Application.systemLanguage.ToString();
            this.resolution = UnityEngine.Screen.currentResolution.ToString();
        }
        public bool DebugMode
        {
            get
            {
                return isDebugBuild;
            }
        }
        /// <summary>
        /// TryGetValue leaves retVal null when the key is absent, so an unmapped language returns
        /// null instead of throwing.
        /// </summary>
        protected String getISOFromUnity(SystemLanguage lang)
        {
            String retVal;
            unityLanguages.TryGetValue(lang, out retVal);
            return retVal;
        }

        protected String getSystemLangFromUnity() 
        {
            return getISOFromUnity(UnityEngine.Application.systemLanguage);
        }


        public string DeviceModel
        {
            get
            {
                return deviceModel;
            }

            set
            {
                deviceModel = value;
            }
        }

        public string Genuine
        {
            get
            {
                return genuine;
            }

            set
            {
                genuine = value;
            }
        }

        public string Platform
        {
            get
            {
                return platform;
            }

            set
            {
                platform = value;
            }
        }

        public string OperatingSystem
        {
            get
            {
                return operatingSystem;
            }

            set
            {
                operatingSystem = value;
            }
        }

        public string DeviceName
        {
            get
            {
                return deviceName;
            }

            set
            {
                deviceName = value;
            }
        }

        public string BundleIdentifier
        {
            get
            {
                return bundleIdentifier;
            }

            set
            {
                this.bundleIdentifier = value;
            }
        }

        public string BundleVersion
        {
            get
            {
                return bundleVersion;
            }

            set
            {
                this.bundleVersion = value;
            }
        }

        public string Did
        {
            get
            {
                return did;
            }

            set
            {
                did = value;
            }
        }

        public string DeviceLocale
        {
            get
            {
                return deviceLocale;
            }

            set
            {
                deviceLocale = value;
            }
        }

        public string DeviceLanguage
        {
            get
            {
                return this._deviceLanguage;
            }
            set
            {
                this._deviceLanguage = value;
            }
        }

        public string DeviceLanguageLong
        {
            get
            {
                return this._deviceLanguageLong;
            }

            set
            {
                this._deviceLanguageLong = value;
            }
        }



        public string Resolution
        {
            get
            {
                return resolution;
            }

            set
            {
                resolution = value;
            }
        }

        /// <summary>
        /// Camera.main is looked up on each call. It is null when no camera is tagged MainCamera,
        /// and this getter then throws.
        /// </summary>
        public int ScreenWidth
        {
            get
            {
                return Camera.main.pixelWidth;
            }
        }
        public int ScreenHeight
        {
            get
            {
                return Camera.main.pixelHeight;
            }
        }

        /// <summary>
        /// updates the device language from the given iso or the system language
        /// @codeCoverageIgnore can not be tested due to missing OS switch
        /// </summary>
        public void UpdateCurrentLanguage(String iso = null)
        {

            // A null argument falls back to the system language, which can itself be null for
            // unmapped languages.
            iso = iso ?? getSystemLangFromUnity();

            // Anything longer than two characters keeps only its first two. For example, "zh-Hans"
            // gives "zh" and "de-DE" gives "de". A code like "en", or null, passes through
            // unchanged.
            this.DeviceLanguage = (iso != null && iso.Length > 2) ? iso.Substring(0, 2) : iso;
            this.DeviceLanguageLong = iso;

        }
        /// <summary>
        /// get the short language from long or zallezo ios like "de-de" or "ja-JP"
        /// </summary>
        /// <param name="languageLong">the language format [ x - x]</param>
        /// <returns>the first part before - or _, lower case</returns>
        public String GetShortLang(String languageLong)
        {
            if (languageLong == null)
                return null;

            // The string is split on both '-' and '_'. Input without a separator yields one
            // element, so parts[0] is the whole string, and "ja-JP" gives "ja". An empty string
            // returns an empty string.
            String[] parts = languageLong.Split('-', '_');

            return parts[0].ToLower();
        }

        /// <summary>
        /// Adapt device language to zallezoformat e.g. PT_pt gets pt  or pt-PT or viceversa (en_GB -> en-GB).
        /// </summary>
        /// <param name="language">to be converted</param>
        /// <returns>the converted language</returns>
        public String GetZallezoIsoFormat(String language)
        {
            if (language == null)
                return null;


            // Separate language/region
            /*** Each platform returns creates this string in its own way
             *  Android, iOS -> downcase-upcase
             *  Unity -> iOS like - only capitalized 
             * 
             */
            String[] parts = language.Split(new char[] { '-', '_' });

            // Only the first two parts are used, so "sr-Latn-RS" becomes "sr-Latn". A region of
            // two characters is made uppercase, as in "en_gb" becoming "en-GB". A longer region,
            // such as a script subtag, becomes title case: "zh_HANS" gives region "HANS", then
            // "Hans", then "zh-Hans".
            if (parts.Length > 1)
            {
                String region = parts[1].ToUpper();
                if (region.Length > 2)
                {
                    region = Char.ToUpper(region[0]) + region.Substring(1).ToLower();
                }
                return parts[0].ToLower() + "-" + region;
            }
            else
            {
                // With no separator, the whole string is only lowercased, so "PT" becomes "pt".
                return parts[0].ToLower();
            }
        }

        /// <summary>
        /// Creates a hash-based message authentication code (hmac) from the parameter message and the given secret
        /// </summary>
        /// <param name="message">the message to create hmac from</param>
        /// <param name="secret">the secret</param>
        /// <returns>hex encoded hmac sha256</returns>
        public String Hmac(string message, string secret)
        {
            // A null secret is treated as an empty key instead of being passed to the HMAC
            // constructor.
            secret = secret ?? string.Empty;
            // Both the key and the message are encoded as UTF-8 bytes, so non-ASCII characters
            // affect the result according to their UTF-8 form.
            var encoding = new System.Text.UTF8Encoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                // BitConverter yields dash-separated uppercase pairs such as "3F-A0-…". Removing
                // the dashes and lowercasing gives 64 lowercase hex characters for the 32-byte
                // SHA-256 digest.
                return BitConverter.ToString(hashmessage).Replace("-", string.Empty).ToLower();
            }
        }
    }
}
