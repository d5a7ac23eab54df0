using IxriVo.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The maker's library parts that stand on the engine's objects: the object pool, the audio bypass.
    public class EngineLibraryTests
    {
        [Fact]
        public void PoolHandsOutUnderTheParentAndTakesBackInactiveUnderTheContainer()
        {
            Host.Reset();
            var container = new GameObject("Pool").transform;
            var parent = new GameObject("Parent").transform;
            var pool = new LGameObjectPool(new[] { container });
            pool.SetPrefab(1, "Effect/FxHit");

            var go = pool.Acquire(1, parent);
            Assert.Same(parent, go.transform.parent);
            Assert.True(go.activeSelf);
            Assert.Equal("FxHit_100", go.name);
            pool.Release(go);
            Assert.Same(container, go.transform.parent);
            Assert.False(go.activeSelf);
            Assert.Same(go, pool.Acquire(1, parent));

            var other = Resources.Load<GameObject>("Effect/FxOther");
            Assert.Equal(100000, pool.GetPrefabType(other));
            Assert.Equal(100000, pool.GetPrefabType(other));
            Assert.Equal(100001, pool.GetPrefabType(Resources.Load<GameObject>("Effect/FxEye")));
            Assert.Equal("FxOther_101", pool.AcquireFromPrefab(other, parent).name);
        }

        [Fact]
        public void AudioBypassRegistersAFileOnceWhateverItsCase()
        {
            LAndroidIxriVo.Init();
            LAudioBypass.Init();
            LAudioBypass.Play("Sound/Shot.wav");
            LAudioBypass.Play("sound/SHOT.WAV", 0.5f);
            Assert.Equal(2, LAudioBypass.Register("Sound/Reload.wav"));
        }
    }
}
