using System;
using IxriVo;
using IxriVo.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EnginePart2Tests
    {
        public EnginePart2Tests()
        {
            Host.Reset();
        }

        static void Near(Vector3 expected, Vector3 actual, float eps = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < eps, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void UIViewportPlacesTheCameraBetweenItsMarkers()
        {
            // A perspective source camera with a 90-degree view on a 16:9 screen: at depth 10 the
            // view is 20 high and 320/9 wide, so these markers sit where the comment puts them,
            // (480,810) and (1440,270) on 1920x1080, the same fractions of any 16:9 screen.
            var source = new GameObject("Source").AddComponent<Camera>();
            source.fieldOfView = 90;
            var topLeft = new GameObject("TopLeft").transform;
            topLeft.position = new Vector3(-80f / 9, 5, 10);
            var bottomRight = new GameObject("BottomRight").transform;
            bottomRight.position = new Vector3(80f / 9, -5, 10);
            var go = new GameObject("Viewport");
            var cam = go.AddComponent<Camera>();
            var viewport = go.AddComponent<UIViewport>();
            viewport.sourceCamera = source;
            viewport.topLeft = topLeft;
            viewport.bottomRight = bottomRight;
            viewport.fullSize = 2;
            Host.Step();

            var r = cam.rect;
            Near(new Vector3(0.25f, 0.25f, 0), new Vector3(r.x, r.y, 0));
            Near(new Vector3(0.5f, 0.5f, 0), new Vector3(r.width, r.height, 0));
            Assert.Equal(1f, cam.orthographicSize, 3);
            Assert.True(cam.enabled);

            topLeft.gameObject.SetActive(false);
            Host.Step();
            Assert.False(cam.enabled);
        }

        static LSphereBounds Spheres(Vector3 bonePos, Vector3 offset, float radius)
        {
            var bone = new GameObject("Bone").transform;
            bone.position = bonePos;
            var bounds = new GameObject("Bounds").AddComponent<LSphereBounds>();
            bounds.PivotBone = bone;
            bounds.Spheres = new[] { new LSphereBounds.Sphere { Bone = bone, Offset = offset, Radius = radius } };
            return bounds;
        }

        [Fact]
        public void RRMeshHandsMeshesRoundRobin()
        {
            var rr = new LRRMesh(2, 4);
            Assert.Null(rr.Peek());
            Vector3[] v0, v1, v2;
            var m0 = rr.Get(out v0);
            var m1 = rr.Get(out v1);
            var m2 = rr.Get(out v2);
            Assert.NotSame(m0, m1);
            Assert.Same(m0, m2);
            Assert.Same(v0, v2);
            Assert.Equal(4, v0.Length);
            Assert.Same(m2, rr.Peek());
        }

        [Fact]
        public void RenderTexturePoolReusesReleasedTexturesOfTheSameSize()
        {
            var a = LRenderTexturePool.Get(512, 256);
            var b = LRenderTexturePool.Get(512, 256);
            Assert.NotSame(a, b);
            LRenderTexturePool.Release(a);
            Assert.NotSame(a, LRenderTexturePool.Get(256, 512));
            Assert.Same(a, LRenderTexturePool.Get(512, 256));
            Assert.Equal(24, a.depth);
            LRenderTexturePool.Release(b);
            Assert.Throws<Exception>(() => LRenderTexturePool.Release(b));
        }

        [Fact]
        public void RenderTextureAtlasRegionsGiveTheirUVTransform()
        {
            var atlas = new LRenderTextureAtlas(512, 256);
            atlas.SetRegion(1, 0, 0, 128, 128, 2);
            atlas.SetRegion(2, 256, 128, 256, 128, 0);
            Assert.Equal(new Vector4(124f / 512, 124f / 256, 2f / 512, 2f / 256), atlas.GetRegionUVTransform(1));
            Assert.Equal(new Vector4(0.5f, 0.5f, 0.5f, 0.5f), atlas.GetRegionUVTransform(2));
            var material = new Material();
            atlas.SetRegionTextureToMaterial(2, material, "_Atlas", "_AtlasUV");
            Assert.Same(atlas.GetAtlasTexture(), material.GetTexture(Shader.PropertyToID("_Atlas")));
            Assert.Throws<InvalidOperationException>(() => atlas.SetActiveRegion(1));
            atlas.StartRendering(Color.black);
            atlas.SetActiveRegion(1);
            Assert.Throws<InvalidOperationException>(() => atlas.SetActiveRegion(3));
            atlas.FinishRendering();
        }

        [Fact]
        public void SphereBoundsCoverTheSpheresAndCatchRaysThroughThem()
        {
            var bounds = Spheres(new Vector3(1, 2, 3), new Vector3(0, 1, 0), 0.5f);
            LBoundBox box = bounds.GetBounds();
            Near(new Vector3(1, 3, 3), box.Center);
            Near(new Vector3(1.1f, 1.1f, 1.1f), box.Size);

            // The ray test uses the sphere's offset centre, and only what lies ahead of the ray.
            Assert.True(bounds.Intersect(new Ray(new Vector3(1, 3, -5), new Vector3(0, 0, 1))));
            Assert.False(bounds.Intersect(new Ray(new Vector3(1, 2, -5), new Vector3(0, 0, 1))));
            Assert.False(bounds.Intersect(new Ray(new Vector3(1, 3, 5), new Vector3(0, 0, 1))));
        }
    }
}
