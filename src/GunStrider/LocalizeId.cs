/*
 * Data-only component holding the Id, Append and KeepFont values for other code to read.
 */
using UnityEngine;

namespace GunStrider
{
	public class LocalizeId : MonoBehaviour
	{
		public string Id;
		public string Append = null;
		[Tooltip("로컬라이징 폰트를 사용하지 않고, UILabel에 지정된 폰트를 사용")]
		public bool KeepFont = false;
	}
}
