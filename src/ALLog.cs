/*
 * Static logger that filters each message by one shared level and hands it, with a fixed tag, to a
 * single IALLogPrinter. Levels are ordered by their number, lower meaning more severe. Each call
 * prints only when the current level is at or above its own, so the default INFO passes Assert,
 * Error, Warn and Info and drops Debug and Verbose. The printer must be set before logging, since
 * every message is silently dropped until then. Formatting failures are reported through the
 * printer's error channel rather than thrown.
 */
using System;
using System.Diagnostics;


namespace BranoVex
{
	internal class ALLog
	{
		private static Level logLevel = Level.INFO;
		private static bool printError = false;
		private static IALLogPrinter printer = null;
		
		private static String formatErrorMessage = "Error formatting log message: {0}, with params: {1}";
		
		/// <summary>
		/// Passed as the tag on every printer call.
		/// </summary>
		private static String LOGTAG = "Zallezo";
		
		#region Loglevel Class
		/// <summary>
		/// The private constructor limits levels to the six static instances, and the operators
		/// compare their numbers, from ASSERT at 0 to VERBOSE at 5.
		/// </summary>
		internal sealed class Level
		{
			public static readonly Level ASSERT = new Level(0, "ASSERT");
			public static readonly Level ERROR = new Level(1, "ERROR");
			public static readonly Level WARN = new Level(2, "WARN");
			public static readonly Level INFO = new Level(3, "INFO");
			public static readonly Level DEBUG = new Level(4, "DEBUG");
			public static readonly Level VERBOSE = new Level(5, "VERBOSE");

			private readonly string name;
			private readonly int value;
			
			private Level(int value, string name)
			{
				this.name = name;
				this.value = value;
			}

			public override string ToString()
			{
				return this.name;
			}

			public static bool operator >(Level l1, Level l2)
			{
				return l1.value > l2.value;
			}

			public static bool operator <(Level l1, Level l2)
			{
				return l1.value < l2.value;
			}

			public static bool operator <=(Level l1, Level l2)
			{
				return l1.value <= l2.value;
			}

			public static bool operator >=(Level l1, Level l2)
			{
				return l1.value >= l2.value;
			}
			
			/// <summary>
			/// Matches case-insensitively on a full name or its first letter, so "W", "warn" and
			/// "Warning" all give WARN; any other text logs an error and returns null, which the
			/// Loglevel setter ignores.
			/// </summary>
			internal static Level Get(string levelString){
				Level toReturn = null;
				
				switch (levelString.ToLower()){
					
					case "a":
					case "assert":
						toReturn = ASSERT;
						break;
					case "e":
					case "error":
						toReturn = ERROR;
						break;
					case "w":
					case "warn":
					case "warning":
						toReturn = WARN;
						break;
					case "i":
					case "info":
						toReturn = INFO;
						break;
					case "d":
					case "debug":
						toReturn = DEBUG;
						break;
					case "v":
					case "verbose":
						toReturn = VERBOSE;
						break;
					default:
						Error("Invalid LogLevel [{0}] it should be 'V' (verbose), 'D' (debug), 'I' (info),'W' (warn), 'E' (error) or 'A' (assert)", levelString);
						break;
				}
            
                return toReturn;
			}
		}
		#endregion

		#region Printer properties


		public ALLog()
		{
		}

		internal static Level Loglevel
		{
			set
			{
				// A null value keeps the current level, so an unrecognized string passed through
				// Level.Get leaves logging unchanged.
				logLevel = value ?? logLevel;
            }
            
			get {
				return logLevel;
			}
		}
		
		internal static bool PrintError
		{
			set
			{
                printError = value;
				
			}
			
			get {
				return printError;
			}
		}

		internal static IALLogPrinter Printer
		{
			private get
			{
				return printer;
			}

			set
			{
				// Only the first non-null printer is kept; later assignments are dropped and
				// announced at debug level through the printer already in place.
				if (Printer == null) printer = value;
				else Debug("IALLogPrinter implementation has already been set. Ignoring.");
			}
		}
		#endregion
		



		public static void Verbose(String message, params object[] parameters)
		{
			if(logLevel >= Level.VERBOSE)
			{
				if (Printer == null) return;
				try
				{
					// Format runs only when parameters are given, so a message without parameters
					// keeps its braces literally: Verbose("a {0}") prints "a {0}".
					Printer.V(LOGTAG, parameters.Length == 0 ? message : string.Format(message, parameters));
				}catch(Exception){
					// A bad format, such as "{1}" with one parameter, lands here and is reported
					// through E whatever the current level, showing the raw message and the
					// parameters joined by commas.
					Printer.E(LOGTAG, string.Format(formatErrorMessage, message, string.Join(", ", parameters)));
                }
			}
		}

		public static void Debug(String message, params object[] parameters)
		{	
			if(logLevel >= Level.DEBUG)
			{
				if (Printer == null) return;
				try
				{
					Printer.D(LOGTAG, parameters.Length == 0 ? message : string.Format(message, parameters));
				}catch(Exception){
					Printer.E(LOGTAG, string.Format(formatErrorMessage, message, string.Join(", ", parameters)));
                }
			}
		}

		public static void Info(String message, params object[] parameters)
		{			
			if(logLevel >= Level.INFO)
			{
				if (Printer == null) return;
				try
				{
					Printer.I(LOGTAG, parameters.Length == 0 ? message : string.Format(message, parameters));
				}catch(Exception){
					Printer.E(LOGTAG, string.Format(formatErrorMessage, message, string.Join(", ", parameters)));
                }
			}
		}

		public static void Warn(String message, params object[] parameters)
		{
			if(logLevel >= Level.WARN)
			{
				if (Printer == null) return;
				try
				{
					Printer.W(LOGTAG, parameters.Length == 0 ? message : string.Format(message, parameters));
				}catch(Exception){
					Printer.E(LOGTAG, string.Format(formatErrorMessage, message, string.Join(", ", parameters)));
                }
			}
		}
		
		public static void Error(String message, params object[] parameters)
		{
			if(logLevel >= Level.ERROR)
			{
				if (Printer == null) return;
				try
				{
					Printer.E(LOGTAG, parameters.Length == 0 ? message : string.Format(message, parameters));
				}catch(Exception){
					Printer.E(LOGTAG, string.Format(formatErrorMessage, message, string.Join(", ", parameters)));
                }
			}
		}

		public static void Assert(String message, params object[] parameters)
		{
			if(logLevel >= Level.ASSERT)
			{
				if (Printer == null) return;
				try
				{
					Printer.A(LOGTAG, parameters.Length == 0 ? message : string.Format(message, parameters));
				}catch(Exception){
					Printer.E(LOGTAG, string.Format(formatErrorMessage, message, string.Join(", ", parameters)));
                }
			}
		}
	}
}
