// Stand-in for the Unity engine: only the members that the analytics code calls. Log messages go
// to the console and, as in Unity, to Application.logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public enum RuntimePlatform
	{
		OSXPlayer,
		WindowsPlayer,
		LinuxPlayer
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error);
		}

		static void Write(object message, LogType type)
		{
			Console.WriteLine(type + ": " + message);
			Application.Report("" + message, new System.Diagnostics.StackTrace(2, true).ToString(), type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(String condition, String stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void Report(String condition, String stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		/// <summary>
		/// A folder of this program's own, as Unity gives each product its own.
		/// </summary>
		public static String persistentDataPath
		{
			get
			{
				return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "persistentDataPath", AppDomain.CurrentDomain.FriendlyName)).FullName;
			}
		}

		public static RuntimePlatform platform
		{
			get
			{
				return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
					: OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}
	}
}
