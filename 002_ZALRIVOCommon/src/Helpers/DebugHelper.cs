/*
 * Debug aids that pause an attached debugger, run code only under one, build a marker exception
 * for obsolete paths, or print the caller's stack.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace ZALRIVO.Common.Helpers {
	public static class DebugHelper {
		[Conditional("DEBUG")]
		public static void Break() {
			if (Debugger.IsAttached) {
			}
		}

		/// <summary>
		/// Conditional("DEBUG") removes these calls, along with their argument evaluation, from
		/// builds without the DEBUG symbol.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Break(string message) {
			if (Debugger.IsAttached) {
				Debugger.Break();
			}
		}

		/// <summary>
		/// Not conditional, so it breaks even in release builds whenever a debugger is attached.
		/// </summary>
		public static void Todo(string message) {
			if (Debugger.IsAttached) {
				Debugger.Break();
			}
		}

		public static void Todo(string messageFormat, params object[] parameters) {
			Todo(String.Format(messageFormat, parameters));
		}

		public static void ExecuteOnlyWhenDebuggerIsAttached(string description, Action action) {
			if (Debugger.IsAttached) {
				action();
			}
		}

		/// <summary>
		/// Returns its input, so it can wrap a condition inline.
		/// </summary>
		public static bool BreakIfFalse(bool value){
			if (!value && Debugger.IsAttached) {
				Debugger.Break();
			}
			return value;
		}

		public static ObsoleteCodeException Obsolete() {
			return new ObsoleteCodeException();
		}

		[Serializable]
		public class ObsoleteCodeException : Exception {
			public ObsoleteCodeException() {
			}
		}

		public static void GetStackTrace() {
			var frames = new StackTrace(1,true).GetFrames();
			if (frames != null) {
				foreach (var frame in frames) {
					frame.GetFileName();
					Console.WriteLine(frame);
				}
			}

		}

	}
}
