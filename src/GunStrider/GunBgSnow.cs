using IxriVo;
using IxriVo.Materials;
using IxriVo.Unity;
using IxriVo.Unity.Materials;
using UnityEngine;

namespace GunStrider
{
    /// <summary>
    /// Adds nothing to GunBgBase, and its Init does nothing.
    /// </summary>
    public class GunBgSnow : GunBgBase
    {
        public override void Init()
        {
        }
    }
}
