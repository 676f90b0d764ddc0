// A plain stand-in for the Unity engine, not Unity itself: the application, device and storage facts the SDK reads,
// PlayerPrefs kept in a file under persistentDataPath, JsonUtility handed on to Newtonsoft.Json, and Debug.logger.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        private static string dataPath;

        /// <summary>~/.config/unity3d/[program name], the same between runs; a test may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            // Unity's property is read-only and on Linux ends in company and product folders; this
            // stub adds a setter and uses only the entry assembly's name.
            get { return dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", identifier); }
            set { dataPath = value; }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        /// <summary>
        /// Always LinuxPlayer here, whatever the host; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string identifier { get { return Assembly.GetEntryAssembly()?.GetName().Name ?? "Unity"; } }

        public static string version { get { return "1.0"; } }

        public static string unityVersion { get { return "stand-in"; } }

        public static bool genuine { get { return true; } }

        /// <summary>The language of the process's UI culture (LANG), English where no SystemLanguage matches.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                if (!culture.IsNeutralCulture && !culture.Parent.Equals(CultureInfo.InvariantCulture))
                    culture = culture.Parent;
                SystemLanguage language;
                string name = new string(culture.EnglishName.Where(char.IsLetter).ToArray());
                // Unity gives Unknown for a language it cannot match, not English as here.
                return Enum.TryParse(name, out language) ? language : SystemLanguage.English;
            }
        }
    }

    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, string> strings = new Dictionary<string, string>();
            public Dictionary<string, int> ints = new Dictionary<string, int>();
        }

        private static Store store;
        private static string storePath;

        private static Store Current()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (path != storePath)
            {
                storePath = path;
                store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : new Store();
            }
            return store;
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
            File.WriteAllText(storePath, JsonConvert.SerializeObject(store));
        }

        public static string GetString(string key)
        {
            string value;
            return Current().strings.TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Current().strings[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Current().ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Current().ints[key] = value;
            Save();
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite);
        }
    }

    public class Logger
    {
        /// <summary>Prints one line, "tag: message", to the console.</summary>
        public void Log(LogType logType, string tag, object message)
        {
            // logType is ignored here, so nothing is filtered; Unity's Logger checks it against
            // its filter and passes it to its log handler.
            Console.WriteLine(tag + ": " + message);
        }
    }

    public static class Debug
    {
        public static readonly Logger logger = new Logger();

        public static bool isDebugBuild { get { return false; } }
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        public static string deviceModel { get { return RuntimeInformation.OSArchitecture.ToString(); } }

        public static string deviceName { get { return Environment.MachineName; } }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        /// <summary>
        /// Returns the machine name, so machines with the same name get the same value; Unity
        /// returns an identifier specific to the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }
}
