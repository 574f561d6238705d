// Stands in for UnityEngine.EventSystems: the UI behaviours' base (input reaches the screens through the player's commands, not through events).
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}
}
