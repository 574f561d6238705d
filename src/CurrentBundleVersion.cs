using UnityEngine;

/// <summary>
/// The file Unity's build writes with the bundle version of the build and when it was made. Here
/// the compile time is that of the scripts' assembly file.
/// </summary>
public static class CurrentBundleVersion {
	public static readonly string version = "1.0";
	public static readonly string compileTime = System.IO.File.GetLastWriteTime (typeof(CurrentBundleVersion).Assembly.Location).ToString ("yyyy-MM-dd HH:mm");
}
