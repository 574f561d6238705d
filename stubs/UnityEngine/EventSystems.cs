// Stands in for UnityEngine.EventSystems: the UI behaviours' base and the scene's EventSystem (input reaches the screens through the player's commands, not through events).
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
	}
}
