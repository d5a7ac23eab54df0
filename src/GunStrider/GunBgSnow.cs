/*
 * Snow background that keeps the base class's default behaviour.
 */
using IxriVo;
using IxriVo.Unity;
using UnityEngine;

namespace GunStrider
{
    public class GunBgSnow : GunBgBase
    {
        public override void Init()
        {
        }
    }
}
