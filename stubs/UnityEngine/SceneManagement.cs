// Stands in for UnityEngine.SceneManagement: one scene, the one the player loads.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get { return "Main"; } }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() {
			return new Scene();
		}
	}
}
