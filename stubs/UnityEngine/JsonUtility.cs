// Stands in for UnityEngine.JsonUtility: hands on to Newtonsoft.Json with Unity's members (public fields and [SerializeField] private fields, no properties).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		class FieldsOnlyResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
				List<MemberInfo> members = new List<MemberInfo>();
				HashSet<string> names = new HashSet<string>();
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (f.IsInitOnly || f.IsNotSerialized)
							continue;
						// Unity also leaves out a field whose own class or struct type lacks
						// [Serializable]; this stub keeps such fields, so Newtonsoft writes and
						// reads them as well.
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
							continue;
						if (names.Add(f.Name))
							members.Add(f);
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				return property;
			}
		}

		static JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new FieldsOnlyResolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static T FromJson<T>(string json) {
			return JsonConvert.DeserializeObject<T>(json, settings);
		}

		public static string ToJson(object obj) {
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint) {
			if (obj == null)
				return string.Empty;
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}
	}
}
