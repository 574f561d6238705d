// Stands in for UnityEngine.Resources and TextAsset: files in the folder "Resources" beside the game (AppContext.BaseDirectory/Resources); an image that has no file gives a blank texture, other assets null.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] _bytes;

		public TextAsset() {
			_bytes = new byte[0];
		}

		internal TextAsset(byte[] bytes) {
			_bytes = bytes;
		}

		public byte[] bytes { get { return _bytes; } }

		public string text {
			get {
				using (StreamReader reader = new StreamReader(new MemoryStream(_bytes), Encoding.UTF8, true))
					return reader.ReadToEnd();
			}
		}

		public override string ToString() {
			return text;
		}
	}

	public static class Resources
	{
		static string folder {
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path) {
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object {
			return (T)Load(path, typeof(T));
		}

		/// <summary>
		/// The first file named path.&lt;any extension&gt; whose asset is of the type asked for: .png/.jpg/.jpeg
		/// give a Texture2D, anything else a TextAsset. When there is none, an image asked for is blank
		/// art (missing art is a blank placeholder), anything else null.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance) {
			if (systemTypeInstance == null)
				systemTypeInstance = typeof(Object);

			string full = Path.Combine(folder, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (!Directory.Exists(dir))
				return Missing(systemTypeInstance, name);

			string[] files = Directory.GetFiles(dir);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files) {
				if (!string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
					continue;

				string ext = Path.GetExtension(file).ToLowerInvariant();
				bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
				Type assetType = image ? typeof(Texture2D) : typeof(TextAsset);
				if (!systemTypeInstance.IsAssignableFrom(assetType))
					continue;

				byte[] data = File.ReadAllBytes(file);
				Object asset;
				if (image) {
					Texture2D texture = new Texture2D(2, 2);
					texture.LoadImage(data);
					asset = texture;
				}
				else
					asset = new TextAsset(data);
				asset.name = Path.GetFileNameWithoutExtension(file);
				return asset;
			}
			return Missing(systemTypeInstance, name);
		}

		static Object Missing(Type type, string name) {
			return type == typeof(Texture) || type == typeof(Texture2D) ? BlankScene.MakeBlank(type, name, null) : null;
		}
	}
}
