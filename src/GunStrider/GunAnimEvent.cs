using UnityEngine;

namespace GunStrider
{
    /// <summary>
    /// Receiver of the player's animation events, added by GunPlayerAnim.AttachAnimEvent.
    /// </summary>
    public class GunAnimEvent : MonoBehaviour
    {
    }
}
