// Stands in for UnityEngine.SystemInfo and DeviceType (a generic Android handheld), StackTraceUtility and Handheld (the full-screen movie is printed and recorded in AndroidDevice.calls).
using System.Diagnostics;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Generic Android"; } }

		public static string deviceName { get { return "<unknown>"; } }

		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() {
			return new StackTrace(1, true).ToString();
		}
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor) {
			AndroidDevice.Record("PlayFullScreenMovie", path);
			return true;
		}
	}
}
