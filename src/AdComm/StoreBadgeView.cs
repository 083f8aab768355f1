/*
 * Holds one inspector-assigned number badge reference and has no behavior.
 */
using UnityEngine;

namespace AdComm
{
    public class StoreBadgeView : MonoBehaviour
    {
        public NumberBadgeView NumberBadge;
    }
}
