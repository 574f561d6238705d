// Stands in for UnityEngine.Application (the game runs as its Android build; paths and hosts come from the settings), RuntimePlatform and SystemLanguage.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		XBOX360 = 10,
		PS3 = 9,
		Android = 11,
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		static string _persistentDataPath;
		static Dictionary<string, string> _hosts;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static string bundleIdentifier { get { return "com.example.game"; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		/// <summary>
		/// The folder named by UNITY_DATA_PATH, else ./UnityData under the current folder; created when first asked.
		/// </summary>
		public static string persistentDataPath {
			get {
				if (_persistentDataPath == null) {
					string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
					if (string.IsNullOrEmpty(path))
						path = Path.Combine(Directory.GetCurrentDirectory(), "UnityData");
					path = Path.GetFullPath(path).TrimEnd('/');
					Directory.CreateDirectory(path);
					_persistentDataPath = path;
				}
				return _persistentDataPath;
			}
		}

		public static string streamingAssetsPath {
			get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
		}

		public static void Quit() {
			Debug.Log("Application.Quit");
			EngineLoop.quitRequested = true;
		}

		public static void OpenURL(string url) {
			AndroidDevice.Record("OpenURL", url);
		}

		/// <summary>
		/// Forgets the settings read so far (data path, hosts, device id, webcam image) and the
		/// PlayerPrefs cache and the services' own state, so that they are read again when next needed.
		/// EngineLoop.Reset calls it. Test hooks (Advertisement.testResult, UnityPurchasing.testPurchaseSucceeds,
		/// AndroidDevice.pickedFile/launchLink/calls) are left as the test set them.
		/// </summary>
		public static void ResetSettings() {
			_persistentDataPath = null;
			_hosts = null;
			PlayerPrefs.ResetCache();
			AndroidDevice.ResetState();
			UnityEngine.Advertisements.Advertisement.ResetState();
		}

		/// <summary>
		/// UNITY_HOSTS "host=http://127.0.0.1:5080,other=http://127.0.0.1:5081": host name -> local base URL.
		/// </summary>
		internal static Dictionary<string, string> hosts {
			get {
				if (_hosts == null) {
					Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					string setting = Environment.GetEnvironmentVariable("UNITY_HOSTS");
					if (!string.IsNullOrEmpty(setting)) {
						foreach (string entry in setting.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)) {
							int eq = entry.IndexOf('=');
							if (eq <= 0)
								continue;
							map[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim().TrimEnd('/');
						}
					}
					_hosts = map;
				}
				return _hosts;
			}
		}
	}
}
