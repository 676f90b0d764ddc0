/*
 * Declares storage calls: create the data files and folders, load app info from a settings file,
 * and locate an app's database folder.
 */
namespace BranoVex
{
	internal interface IALArchive
	{
		bool CreateFilesAndDirectories(string dataDir, string settingsFilePath, string settingsFileName, bool skipExistingDirectories);

		ALAppInfo LoadAppInfo(string dataDir, string settingsFilePath, string settingsFileName, ALAppInfo info = null);

		string GetDatabaseDir(string dataDir, string appId);
	}
}
