// Stands in for the Unity Ads module (UnityEngine.Advertisements): initialized at start, as the engine's Ads service is, so ready; a shown ad plays to its end and reports Advertisement.testResult (Finished unless a test sets Skipped or Failed) after its length in game time.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public enum DebugLevel
		{
			None = 0,
			Error = 1,
			Warning = 2,
			Info = 4,
			Debug = 8
		}

		/// <summary>
		/// What Show reports. Only tests set it.
		/// </summary>
		public static ShowResult testResult = ShowResult.Finished;

		/// <summary>An ad's length, in seconds of game time.</summary>
		public const float length = 15f;

		public static DebugLevel debugLevel { get; set; }

		public static bool isSupported { get { return true; } }

		public static bool isInitialized { get; private set; } = true;

		internal static void ResetState() {
			isInitialized = true;
		}

		public static void Initialize(string appId, bool testMode = false) {
			isInitialized = true;
		}

		public static bool IsReady(string placementId = null) {
			return isInitialized;
		}

		/// <summary>
		/// The ad "plays" and the callback hears testResult at its end, through the caller's own object.
		/// </summary>
		public static void Show(string placementId = null, ShowOptions options = null) {
			Debug.Log("Advertisement.Show " + placementId + " -> " + testResult);
			if (options == null || options.resultCallback == null)
				return;
			Action<ShowResult> callback = options.resultCallback;
			ShowResult result = testResult;
			ServiceCallbacks.NextFrame(callback.Target, () => callback(result), length);
		}
	}
}
