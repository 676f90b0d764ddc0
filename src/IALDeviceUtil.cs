/*
 * Declares device-language calls: the long language name, its short form, and format conversion.
 */
namespace BranoVex
{
	internal interface IALDeviceUtil
	{
		string DeviceLanguageLong { get; }

		void UpdateCurrentLanguage(string iso = null);

		string GetShortLang(string languageLong);

		string GetZallezoIsoFormat(string language);
	}
}
