// Engine stand-in: the scene's EventSystem (UnityEngine.EventSystems); input reaches the handlers through the host or a test, not through it.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour { }
}
