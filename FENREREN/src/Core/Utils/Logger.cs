using System;
using UnityEngine;

namespace FENREREN.Core.Utils
{
	/**
	 * 		Logger
	 * 
	 * 		Generic abstraction of Unity logging.
	 * 
	 */
	static class Logger 
	{
		[Flags]
		public enum DebugLevel {
			/** The DEBUG_CRITICAL. */
			DEBUG_CRITICAL = 1,
			/** The DEBUG_ERROR. */
			DEBUG_ERROR = 2,
			/** The DEBUG_WARN. */
			DEBUG_WARN = 3,
			/** The DEBUG_INFO. */
			DEBUG_INFO = 4,
			/** The DEBUG_NO_LOG. */
			DEBUG_NO_LOG = 5,
		};

		/// <summary>
		/// Gets or sets the logger level.
		/// </summary>
		/// <value>The logger level.</value>
		internal static DebugLevel LoggerLevel {
			// Left unset it is 0, below every level, so all messages pass until
			// SetDebugLoggingLevel is called.
			get;
			set;
		} 

		/// <summary>
		/// Sets the debug logging level.
		///  
		/// This changes the logging level.  If the log level is set at the critical level, the other
		/// lower logging levels will automatically be displayed.
		/// 
		/// If the log level is set to the DEBUG_NO_LOG, no log output will be displayed.
		/// 
		/// </summary>
		/// <param name="nDebugLevel">N debug level.</param>
		internal static void SetDebugLoggingLevel(DebugLevel nDebugLevel) {
			LoggerLevel = nDebugLevel;
		}

		/// <summary>
		/// Clog the specified message and list.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="list">List.</param>
		internal static void C(System.Object message, params System.Object[] list) {
			// message must not be null, since GetType is called on it before LogHelper runs.
			LogHelper(message.GetType(), message, list, Logger.DebugLevel.DEBUG_CRITICAL, "[CRITICAL]: ");
		}

		/// <summary>
		/// Elog the specified message and list.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="list">List.</param>
		internal static void E(System.Object message, params System.Object[] list) {
			LogHelper(message.GetType(), message, list, Logger.DebugLevel.DEBUG_ERROR, "[ERROR]: ");
		}

		/// <summary>
		/// Wlog the specified message and list.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="list">List.</param>
		internal static void W(System.Object message, params System.Object[] list) {
			LogHelper(message.GetType(), message, list, Logger.DebugLevel.DEBUG_WARN, "[WARN]: ");
		}

		/// <summary>
		/// Ilog the specified message and list.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="list">List.</param>
		internal static void I(System.Object message, params System.Object[] list) {
			LogHelper(message.GetType(), message, list, Logger.DebugLevel.DEBUG_INFO, "[INFO]: ");
		}

		/// <param name="type">Type.</param>
		/// <param name="message">Message.</param>
		/// <param name="list">List.</param>
		/// <param name="level">Level.</param>
		/// <param name="prefix">Prefix.</param>
		private static void LogHelper(Type type, System.Object message, System.Object[] list, DebugLevel level, string prefix) {

			try {
				if(LoggerLevel <= level) {
					string result = null;
					if(list.Length > 0) {
						// With arguments, message.ToString() serves as the String.Format pattern.
						result = prefix + String.Format(message.ToString(), list);
					}
					else if(type == typeof(string) || !(message is UnityEngine.Object)) {
						result = prefix + message;
					}
                    
				    if(result != null) {
				        if(level <= Logger.DebugLevel.DEBUG_ERROR) {
							UnityEngine.Debug.LogError(result);
						}
						else if(level <= Logger.DebugLevel.DEBUG_WARN) {
							UnityEngine.Debug.LogWarning(result);
				        } else { 
							UnityEngine.Debug.Log(result);
					    }
					} else {
                        //This is the case when you log an object and not a string
						if(level <= Logger.DebugLevel.DEBUG_ERROR) {
							// The Unity Object is passed as the log context, so the prefix is the
							// only text.
							UnityEngine.Debug.LogError(prefix, (UnityEngine.Object)(message));
						}
						else if(level <= Logger.DebugLevel.DEBUG_WARN) {
							UnityEngine.Debug.LogWarning(prefix, (UnityEngine.Object)(message));
						} else {
							UnityEngine.Debug.Log(prefix, (UnityEngine.Object)(message));
						}
					}
				}
			} catch (MissingMethodException) {
				// When a MissingMethodException escapes the Unity calls, only string messages are
				// written, with their prefix, to Console; the rest are dropped.
				if(type == typeof(string)) {
					Console.WriteLine(prefix + message);
				}
			}
		}
	}
}
