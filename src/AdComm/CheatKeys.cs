using UnityEngine;
using KeyCode = UnityEngine.KeyCode;

namespace AdComm {
	/// <summary>
	/// Empty component; it has no behaviour of its own.
	/// </summary>
	public class CheatKeys : MonoBehaviour {
	}
}
