// Stands in for UnityEngine.PlayerPrefs: a key/value store kept in persistentDataPath/playerprefs.json, written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string fileName {
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
		}

		static Dictionary<string, object> prefs {
			get {
				if (values == null) {
					values = new Dictionary<string, object>();
					if (File.Exists(fileName)) {
						JObject stored = JObject.Parse(File.ReadAllText(fileName));
						foreach (JProperty p in stored.Properties()) {
							switch (p.Value.Type) {
							case JTokenType.Integer:
								values[p.Name] = p.Value.Value<int>();
								break;
							case JTokenType.Float:
								values[p.Name] = p.Value.Value<float>();
								break;
							default:
								values[p.Name] = p.Value.Value<string>();
								break;
							}
						}
					}
				}
				return values;
			}
		}

		internal static void ResetCache() {
			values = null;
		}

		public static void SetInt(string key, int value) {
			prefs[key] = value;
			// Each change is written to the file at once here, while Unity keeps changes in memory
			// and writes them on quit or on Save.
			Save();
		}

		public static void SetFloat(string key, float value) {
			prefs[key] = value;
			Save();
		}

		public static void SetString(string key, string value) {
			prefs[key] = value;
			Save();
		}

		public static int GetInt(string key, int defaultValue = 0) {
			object value;
			if (prefs.TryGetValue(key, out value) && value is int)
				return (int)value;
			return defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f) {
			object value;
			if (prefs.TryGetValue(key, out value) && value is float)
				return (float)value;
			return defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			object value;
			if (prefs.TryGetValue(key, out value) && value is string)
				return (string)value;
			return defaultValue;
		}

		public static bool HasKey(string key) {
			return prefs.ContainsKey(key);
		}

		public static void DeleteKey(string key) {
			prefs.Remove(key);
			Save();
		}

		public static void DeleteAll() {
			prefs.Clear();
			Save();
		}

		public static void Save() {
			File.WriteAllText(fileName, JsonConvert.SerializeObject(prefs, Formatting.Indented));
		}
	}
}
