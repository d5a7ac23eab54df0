/*
 * Tests helpers from the IxriVo library on top of the engine stubs. Most tests start with
 * Host.Reset, build a small scene of GameObjects, advance time with Host.RunSeconds and then read
 * the objects, the callbacks' records or Host.GuiLabels. The audio test relies on its two Init
 * calls instead of Host.Reset.
 */
using System.Collections.Generic;
using IxriVo;
using IxriVo.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The maker's library parts that stand on the engine's objects: hierarchy and timing helpers, the object
    // pool, the audio bypass.
    public class EngineLibraryTests
    {
        /// <summary>
        /// Empty: it only gives FloatLerp and DelayedCall a component to run on.
        /// </summary>
        class Runner : MonoBehaviour { }

        [Fact]
        public void TheFpsDisplayDrawsTheFrameRateScaledToTheScreen()
        {
            Host.Reset();
            new GameObject("Fps").AddComponent<LFPSDisplay>();
            // The expected "60" after one second ties this test to the rate at which the host
            // steps frames.
            Host.RunSeconds(1f);

            var label = Assert.Single(Host.GuiLabels);
            Assert.Equal("60", label.text);
            // Integer arithmetic: a 1080-high screen gives 25 * 1080 / 720 = 37, the .5 dropped.
            Assert.Equal(25 * Screen.height / 720, label.style.fontSize);
        }

        [Fact]
        public void FindChildTakesAPathAndSearchForNameFindsInactiveObjects()
        {
            Host.Reset();
            var root = new GameObject("Root");
            var panel = new GameObject("Panel");
            panel.transform.SetParent(root.transform, false);
            var label = new GameObject("Label");
            label.transform.SetParent(panel.transform, false);
            label.SetActive(false);

            // A path goes down from the root's children, so a grandchild's bare name is not found;
            // the inactive label is still returned by its path.
            Assert.Same(label, root.FindChild("Panel/Label"));
            Assert.Null(root.FindChild("Label"));
            Assert.Same(label.transform, root.transform.FindChild<Transform>("Panel/Label"));
            // SearchForName looks through the whole tree, the root itself included, and gives null
            // when no object has the name.
            Assert.Same(label, root.SearchForName("Label"));
            Assert.Same(root, root.SearchForName("Root"));
            Assert.Null(root.SearchForName("Missing"));
        }

        [Fact]
        public void DelayedCallAndFloatLerpRunOverFramesToTheEndValueAndFinishOnce()
        {
            Host.Reset();
            var runner = new GameObject("Runner").AddComponent<Runner>();
            var values = new List<float>();
            var phases = new List<KeyValuePair<int, float>>();
            int finished = 0, phasesFinished = 0, called = 0;
            // From 0 to 10 over 0.5 seconds, so after 0.2 seconds the value is near 0.2 / 0.5 * 10
            // = 4; the check allows 3 to 5 for frame steps.
            runner.FloatLerp(0f, 10f, 0.5f, v => values.Add(v), () => finished++);
            // Three phases of 0.1, 0 and 0.2 seconds, reported as (phase index, t); the
            // zero-length middle phase must still report t = 1.
            runner.FloatLerp(new[] { 0.1f, 0f, 0.2f }, (i, t) => phases.Add(new KeyValuePair<int, float>(i, t)), () => phasesFinished++);
            // Due at 0.25 seconds, so not yet called after 0.2 but called exactly once by 1.2.
            runner.DelayedCall(0.25f, () => called++);

            Host.RunSeconds(0.2f);
            Assert.Equal(0, called);
            Assert.InRange(values[values.Count - 1], 3f, 5f);
            Host.RunSeconds(1f);
            Assert.Equal(1, called);
            Assert.Equal(10f, values[values.Count - 1]);
            // The end value is delivered once, not again on later frames.
            Assert.Single(values, v => v == 10f);
            Assert.Equal(1, finished);
            Assert.Equal(new KeyValuePair<int, float>(1, 1f), phases.Find(p => p.Key == 1));
            Assert.Equal(new KeyValuePair<int, float>(2, 1f), phases[phases.Count - 1]);
            Assert.Equal(1, phasesFinished);
        }

        [Fact]
        public void PoolHandsOutUnderTheParentAndTakesBackInactiveUnderTheContainer()
        {
            Host.Reset();
            var container = new GameObject("Pool").transform;
            var parent = new GameObject("Parent").transform;
            // Released objects are parked under the container passed here.
            var pool = new LGameObjectPool(new[] { container });
            pool.SetPrefab(1, "Effect/FxHit");

            var go = pool.Acquire(1, parent);
            Assert.Same(parent, go.transform.parent);
            Assert.True(go.activeSelf);
            // Prefab name plus an instance number; this first instance gets 100.
            Assert.Equal("FxHit_100", go.name);
            pool.Release(go);
            Assert.Same(container, go.transform.parent);
            Assert.False(go.activeSelf);
            // A released object is handed out again instead of a new one being made.
            Assert.Same(go, pool.Acquire(1, parent));

            var other = Resources.Load<GameObject>("Effect/FxOther");
            // An unregistered prefab gets a type from 100000 up, the same one on every call, and
            // the next new prefab gets 100001.
            Assert.Equal(100000, pool.GetPrefabType(other));
            Assert.Equal(100000, pool.GetPrefabType(other));
            Assert.Equal(100001, pool.GetPrefabType(Resources.Load<GameObject>("Effect/FxEye")));
            // The instance number runs across types: the reused FxHit took no new number, so this
            // instance gets 101.
            Assert.Equal("FxOther_101", pool.AcquireFromPrefab(other, parent).name);
        }

        [Fact]
        public void AudioBypassRegistersAFileOnceWhateverItsCase()
        {
            LAndroidIxriVo.Init();
            LAudioBypass.Init();
            LAudioBypass.Play("Sound/Shot.wav");
            LAudioBypass.Play("sound/SHOT.WAV", 0.5f);
            // The two plays of one file, differing only in case, must register it once, so the
            // next new file gets 2.
            Assert.Equal(2, LAudioBypass.Register("Sound/Reload.wav"));
        }
    }
}
