// Stands in for UnityEngine.SceneManagement: the scripts only name the namespace, which a type must hold.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
	}
}
