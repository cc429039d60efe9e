/*
 * Thin wrappers over Unity's formatted Debug logging for info, warning and error. Because each
 * method carries Conditional("DEBUG"), calls to them, including evaluation of their arguments, are
 * dropped from builds where DEBUG is not defined.
 */
using System.Diagnostics;

using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CoreFramework
{
	public static class LogUtils
	{
		[Conditional("DEBUG")]
        public static void DebugLog(string in_format, params object[] in_args)
        {
            Debug.LogFormat(in_format, in_args);
        }

        [Conditional("DEBUG")]
        public static void WarningLog(string in_format, params object[] in_args)
        {
			Debug.LogWarningFormat(in_format, in_args);
        }

        [Conditional("DEBUG")]
        public static void ErrorLog(string in_format, params object[] in_args)
        {
			Debug.LogErrorFormat(in_format, in_args);
        }

        [Conditional("DEBUG")]
        public static void Assert(bool in_condition, string in_format, params object[] in_args)
        {
			
		}

		[Conditional("DEBUG")]
		private static void LogToScreen(string in_format, params object[] in_args)
        {
			
		}
	}
}
