/*
 * Marker component: children that carry it stay active when GunBackground hides props.
 */
using UnityEngine;

namespace GunStrider
{
    public class GunBgNoHide : MonoBehaviour
    {
    }
}
