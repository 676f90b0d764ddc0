/*
 * Declares the shared configuration: device, archive, database factory and log services, settings,
 * delegates looked up by type, and the current app info.
 */
namespace BranoVex
{
	internal interface IALConfig
	{
		IALDeviceUtil ALDeviceUtil { get; }

		IALArchive ALArchive { get; }

		IALDBFactory ALDBFactory { get; }

		IALLogPrinter ALLogPrinter { get; }

		ALSettings Settings { get; }

		T GetDelegate<T>();

		void SetDelegate<T>(T delegateImpl);

		ALAppInfo LoadCurrentAppInfo(ALAppInfo info);

		void StoreCurrentAppInfo(ALAppInfo info);
	}
}
