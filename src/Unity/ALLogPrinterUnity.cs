/*
 * Sends the library's log calls to Unity's default logger, one method per level. Each call passes
 * the caller's tag joined by " - " to the level name as Unity's tag, and passes the message
 * unchanged.
 */
namespace BranoVex.Unity
{
	internal class ALLogPrinterUnity : IALLogPrinter
	{

		/// <summary>
		/// Verbose, debug and info all use LogType.Log, so only the tag text tells them apart in
		/// Unity's console; warn, error and assert use Warning, Error and Assert.
		/// </summary>
		void IALLogPrinter.V (string tag, string msg)
		{
			UnityEngine.Debug.logger.Log(UnityEngine.LogType.Log, tag + " - " + ALLog.Level.VERBOSE, msg);
		}

		void IALLogPrinter.D (string tag, string msg)
		{
			UnityEngine.Debug.logger.Log(UnityEngine.LogType.Log, tag + " - " + ALLog.Level.DEBUG, msg);
		}

		void IALLogPrinter.I (string tag, string msg)
		{
			UnityEngine.Debug.logger.Log(UnityEngine.LogType.Log, tag + " - " + ALLog.Level.INFO, msg);
		}

		void IALLogPrinter.W (string tag, string msg)
		{
			UnityEngine.Debug.logger.Log(UnityEngine.LogType.Warning, tag + " - " + ALLog.Level.WARN, msg);
		}

		void IALLogPrinter.E (string tag, string msg)
		{
			UnityEngine.Debug.logger.Log(UnityEngine.LogType.Error, tag + " - " + ALLog.Level.ERROR, msg);
		}

		void IALLogPrinter.A (string tag, string msg)
		{
			UnityEngine.Debug.logger.Log(UnityEngine.LogType.Assert, tag + " - " + ALLog.Level.ASSERT, msg);
		}
	}
}
