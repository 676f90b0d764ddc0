/*
 * Declares per-language database calls under a data folder: get (optionally creating), persist,
 * and check support.
 */
namespace BranoVex
{
	internal interface IALDBFactory
	{
		IALDatabase GetDatabaseForLanguage(string language, bool createIfNotExists, string dataDir);

		void PersistDatabaseForLanguage(string language, string dataDir);

		bool IsLanguageSupported(string language, string dataDir);
	}
}
