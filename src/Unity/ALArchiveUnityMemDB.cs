/*
 * Copies per-language database files bundled as Unity Resources text assets onto disk, and reads
 * the app info JSON from the same Resources folder under Data/<settingsFileName>.
 * CreateFilesAndDirectories first calls LoadAppInfo for the app id and builds the target folder
 * with GetDatabaseDir. It then reads a newline-separated language list and writes one file per
 * language into that folder.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BranoVex.Unity
{
    internal class ALArchiveUnityMemDB : IALArchive
    {

		const string ZALLEZO_DIR_NAME = "Zallezo";
        const string ZALLEZO_APPINFO_NAME = "app.zallezo";
		const string ZALLEZO_RESOURCE_DATA_SUBDIR = "Data";
		
		public ALArchiveUnityMemDB()
		{
		}

		public bool CreateFilesAndDirectories(string dataDir, string settingsFilePath, string settingsFileName, bool skipExistingDirectories)
		{
			ALLog.Debug("CreateFilesAndDirectoriesMemDB datadir {0}, settingsFilename {1}", dataDir, settingsFileName);

			try {
                // load mem db files from Resources
                var resourcesPath = Path.Combine(ZALLEZO_RESOURCE_DATA_SUBDIR, settingsFileName);

                // Get languages
                var appInfo = LoadAppInfo(dataDir, settingsFilePath, settingsFileName);
                // If LoadAppInfo yielded null, reading AppId throws here and the catch below
                // returns false before any directory is made.
                var dataPath = GetDatabaseDir(dataDir, appInfo.AppId);
                Directory.CreateDirectory(dataPath);

                TextAsset languages = Resources.Load<TextAsset>(Path.Combine(resourcesPath, "languages.zallezo"));

                // Trim drops a trailing newline so no empty language entry results, and the
                // pattern accepts CRLF, CR or LF endings; for example "en\r\nde\n" gives ["en",
                // "de"].
                string[] langs = Regex.Split(languages.text.Trim(), "\r\n|\r|\n");

                foreach (string lang in langs)
                {
                    string fileName = lang + ".zallezo";
                    var path = Path.Combine(dataPath, fileName);

                    // Without the skip flag an existing file is overwritten.
                    if (skipExistingDirectories && File.Exists(path))
                    {
                        ALLog.Debug("Serialized mem DB file already exists, skipping : {0}", path);
                        continue;
                    }

                    TextAsset langDB = Resources.Load<TextAsset>(Path.Combine(resourcesPath, fileName));

                    File.WriteAllBytes(path, langDB.bytes);

                    ALLog.Debug("Created serialized mem DB file : {0}", path);
                }
            } catch (System.Exception e) {
                ALLog.Error("Error trying to create Zallezo data structure! {0}", e, e);
                // An exception ends the whole loop; files written for earlier languages stay on
                // disk.
                return false;
            }
			
			return true;
		}
		
		public ALAppInfo LoadAppInfo(string dataDir, string settingsFilePath, string settingsFileName, ALAppInfo info = null)
		{
            try
            {
				var resourcesPath = Path.Combine(ZALLEZO_RESOURCE_DATA_SUBDIR, settingsFileName);
				var appInfoFile = Path.Combine(resourcesPath, ZALLEZO_APPINFO_NAME);
				TextAsset appInfoFromResources = Resources.Load<TextAsset>(appInfoFile);
				// The null-conditional yields null text for a missing asset instead of throwing at
				// this point.
				string readInfoData = appInfoFromResources?.text;

                if (appInfoFromResources == null) {
					ALLog.Debug("Couldn't load appInfo from Resources {0}", appInfoFile);
				}
				
                // A caller-supplied object has its fields overwritten in place; otherwise a new
                // instance is built.
                if (info != null) {
				    JsonUtility.FromJsonOverwrite(readInfoData, info);
                }
				else {
				    info = JsonUtility.FromJson<ALAppInfo>(readInfoData);
				}

            } catch (System.Exception e){
                ALLog.Error("Error trying to read AppInfo from string! Please make sure you executed 'Zallezo->Initialize->For In-Memory DB' in the editor.", e);
            }
            // After an exception the caller's object, or null, comes back unchanged.
            return info;
		}
		
        public string GetDatabaseDir(string dataDir, string appId)
        {
            // For example, dataDir "/data" and appId "abc" give "/data/Zallezo/abc".
            return Path.Combine(Path.Combine(dataDir, ZALLEZO_DIR_NAME), appId);
        }
	}
}
