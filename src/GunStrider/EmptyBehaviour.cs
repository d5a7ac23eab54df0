/*
 * Component with no members of its own, added to pooled effect objects so delayed calls and lerps
 * can run on them.
 */
using UnityEngine;

namespace GunStrider
{
	class EmptyBehaviour : MonoBehaviour {}
}
