// Stands in for the game's Android activity behind AndroidJavaObject/AndroidJavaClass (permissions granted, android_id, photo and gallery answers, launch link, share/alarms/log recorded) and for WebCamTexture (the image of UNITY_WEBCAM_IMAGE, else blank white).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// The device around the game: what the player's commands and tests hand it, and what it was asked.
	/// </summary>
	public static class AndroidDevice
	{
		static string _pickedFile;
		static string cropRequest;
		static string callbackObject;
		static string androidId;

		/// <summary>
		/// The picture that takePicture/pickImage answer with (the player's `pick FILE`). A request made before
		/// it is set waits for it; each answer uses it up.
		/// </summary>
		public static string pickedFile {
			get { return _pickedFile; }
			set {
				_pickedFile = value;
				if (cropRequest != null && !string.IsNullOrEmpty(value))
					AnswerCrop();
			}
		}

		/// <summary>
		/// The link the game was launched with (the player's `link URL`); getUrlScheme hands it over once.
		/// </summary>
		public static string launchLink;

		/// <summary>
		/// What the game asked of the device: "share(...)", "setAlarm(...)", "removeAlarm(...)", "log(...)",
		/// "OpenURL(...)", "PlayFullScreenMovie(...)", and what stand-ins add through Record (toasts).
		/// </summary>
		public static List<string> calls = new List<string>();

		/// <summary>
		/// Prints what the device was asked and adds it to calls as name(arg1, arg2, ...).
		/// </summary>
		public static void Record(string name, params object[] args) {
			string entry = name + "(" + string.Join(", ", args) + ")";
			calls.Add(entry);
			Debug.Log("Android: " + entry);
		}

		internal static void ResetState() {
			cropRequest = null;
			callbackObject = null;
			androidId = null;
		}

		/// <summary>
		/// UNITY_ANDROID_ID, else an id made once and kept in persistentDataPath/android_id.
		/// </summary>
		static string AndroidId() {
			if (androidId == null) {
				string id = Environment.GetEnvironmentVariable("UNITY_ANDROID_ID");
				if (string.IsNullOrEmpty(id)) {
					string file = Path.Combine(Application.persistentDataPath, "android_id");
					if (File.Exists(file))
						id = File.ReadAllText(file).Trim();
					if (string.IsNullOrEmpty(id)) {
						id = Guid.NewGuid().ToString("N").Substring(0, 16);
						File.WriteAllText(file, id);
					}
				}
				androidId = id;
			}
			return androidId;
		}

		/// <summary>
		/// The activity's answer to a photo or gallery request: onCropSucceed(full path of pickedFile) sent to the
		/// callback object on the next frame, as UnitySendMessage does.
		/// </summary>
		static void AnswerCrop() {
			string path = Path.GetFullPath(_pickedFile);
			Debug.Log("Android: " + cropRequest + " -> " + path);
			cropRequest = null;
			_pickedFile = null;
			SendToCallbackObject("onCropSucceed", path);
		}

		static void SendToCallbackObject(string method, string arg) {
			string name = callbackObject;
			GameObject host = name == null ? null : GameObject.Find(name);
			if (host == null) {
				Debug.LogWarning("Android: no callback object for " + method);
				return;
			}
			ServiceCallbacks.NextFrame(host.GetComponent<MonoBehaviour>(), () => {
				GameObject target = GameObject.Find(name);
				if (target != null)
					target.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
			});
		}

		/// <summary>
		/// A call through AndroidJavaObject/AndroidJavaClass: what the activity and the few Android classes the
		/// game names answer.
		/// </summary>
		internal static object Answer(AndroidJavaObject target, string method, object[] args) {
			switch (target.className + "." + method) {
			case "com.unity3d.player.UnityPlayer.currentActivity":
				return new AndroidJavaObject("activity");
			case "java/util/Locale.getDefault":
				return new AndroidJavaObject("java.util.Locale");
			case "java.util.Locale.toString":
				return "en_US";
			case "android.provider.Settings$Secure.getString":
				return args.Length > 1 && (args[1] as string) == "android_id" ? AndroidId() : null;
			case "android.content.pm.PackageManager.getInstallerPackageName":
				return null;
			}

			if (target.className != "activity") {
				Debug.LogWarning("Android: " + target.className + "." + method + " is not in the stand-in");
				return null;
			}

			switch (method) {
			case "setCallbackObject":
				callbackObject = (string)args[0];
				return null;
			case "getContentResolver":
				return new AndroidJavaObject("android.content.ContentResolver");
			case "getPackageManager":
				return new AndroidJavaObject("android.content.pm.PackageManager");
			case "authorizePushPermission":
			case "autorizeCameraPermissions":
			case "autorizeStoragePermissions":
			case "checkCameraPermissions":
			case "checkStoragePermissions":
				return true;
			case "takePicture":
			case "pickImage":
				cropRequest = method;
				if (!string.IsNullOrEmpty(_pickedFile))
					AnswerCrop();
				else
					Debug.Log("Android: " + method + " waits for a picked file");
				return true;
			case "getUrlScheme":
				string link = launchLink ?? string.Empty;
				launchLink = null;
				return link;
			case "share":
				Record(method, args);
				return true;
			default:
				Record(method, args);
				return null;
			}
		}
	}

	/// <summary>
	/// A Java object or class of the device. Calls are answered by AndroidDevice.
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		internal string className;

		public AndroidJavaObject(string className, params object[] args) {
			this.className = className;
		}

		static T As<T>(object value) {
			if (value == null)
				return default(T);
			return (T)value;
		}

		public void Call(string methodName, params object[] args) {
			AndroidDevice.Answer(this, methodName, args);
		}

		public T Call<T>(string methodName, params object[] args) {
			return As<T>(AndroidDevice.Answer(this, methodName, args));
		}

		public void CallStatic(string methodName, params object[] args) {
			AndroidDevice.Answer(this, methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args) {
			return As<T>(AndroidDevice.Answer(this, methodName, args));
		}

		public T GetStatic<T>(string fieldName) {
			return As<T>(AndroidDevice.Answer(this, fieldName, new object[0]));
		}

		public void Dispose() {
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) {
		}
	}

	/// <summary>
	/// The device camera: shows the image named by UNITY_WEBCAM_IMAGE (read when first needed), else a blank
	/// white picture of the size asked for.
	/// </summary>
	public sealed class WebCamTexture : Texture
	{
		int requestedWidth;
		int requestedHeight;
		Texture2D picture;

		public WebCamTexture(int requestedWidth, int requestedHeight) {
			this.requestedWidth = requestedWidth;
			this.requestedHeight = requestedHeight;
		}

		Texture2D Picture() {
			if (picture == null) {
				string file = Environment.GetEnvironmentVariable("UNITY_WEBCAM_IMAGE");
				if (!string.IsNullOrEmpty(file) && File.Exists(file)) {
					picture = new Texture2D(2, 2);
					picture.LoadImage(File.ReadAllBytes(file));
				}
				else {
					picture = new Texture2D(requestedWidth, requestedHeight);
					Color32[] white = new Color32[requestedWidth * requestedHeight];
					for (int i = 0; i < white.Length; i++)
						white[i] = new Color32(255, 255, 255, 255);
					picture.SetPixels32(white);
					picture.Apply();
				}
			}
			return picture;
		}

		public override int width { get { return Picture().width; } }

		public override int height { get { return Picture().height; } }

		public bool isPlaying { get; private set; }

		public void Play() {
			isPlaying = true;
		}

		public void Stop() {
			isPlaying = false;
		}

		public Color32[] GetPixels32() {
			return Picture().GetPixels32();
		}
	}

	/// <summary>
	/// Callbacks that the real services deliver later: on the next frame or after the seconds given,
	/// through a coroutine of the behaviour they are for (at once when there is none or it is inactive).
	/// </summary>
	internal static class ServiceCallbacks
	{
		public static void NextFrame(object host, Action action, float seconds = 0f) {
			MonoBehaviour mb = host as MonoBehaviour;
			if (mb != null && mb.gameObject.activeInHierarchy) {
				mb.StartCoroutine(Wait(action, seconds));
				return;
			}
			action();
		}

		static IEnumerator Wait(Action action, float seconds) {
			yield return seconds > 0f ? new WaitForSeconds(seconds) : null;
			action();
		}
	}
}
