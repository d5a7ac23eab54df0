/*
 * Projects the player and up to six NPCs onto a plane as seen from a point light. Each source
 * renders into its own region of one static render-texture atlas shared by all instances. Init
 * lays out the atlas, creates one projector per slot and attaches a bridge to the main camera, so
 * Render runs before each frame that camera draws. SetPlayer and SetNpc attach source objects,
 * whose visible renderers are drawn into their slot. Render first updates the projection of every
 * slot that has a source, then clears the atlas once and renders each slot into its region.
 */
using IxriVo;
using IxriVo.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GunStrider
{
    public class GunLightProjection : MonoBehaviour
    {
        private enum Index
        {
            Player,
            Enemy_1,
            Enemy_2,
            Enemy_3,
            Enemy_4,
            Enemy_5,
            Enemy_6
        };
        private class Projection
        {
            public GameObject Source;
            public int RenderTargetId;
            public LPlaneProjector Projector;
        };

        private static int mRTTUnit;
        /// <summary>
        /// Shared by every instance. Its size is 4 units by 2 units, so the default unit of 256
        /// gives 1024x512.
        /// </summary>
        private static RenderTexture mRenderTexture;

        private Dictionary<Index, Projection> mProjections;
        private List<LPlaneProjector> mProjectorList;
        private bool mInitialized;
        private Plane mTargetPlane;
        private LRenderTextureAtlas mRTTAtlas;

        public Color ProjectionColor = Color.black;
        public Vector3 PlaneNormal = Vector3.up;
        public Vector3 PlaneOrigin = Vector3.zero;
        public Vector3 LightPos = new Vector3(-20, 50, -20);
        public Transform QuadContainer;
        public Material QuadMaterialTemplate;
        public Material ProjectionMaterialTemplate;
        public bool NoNpc;

        public List<LPlaneProjector> Projectors { get { return mProjectorList; } }

        public static void SetupRenderTarget(int rttUnit = 256)    // shared
        { 
            mRTTUnit = rttUnit;
            mRenderTexture = new RenderTexture(mRTTUnit * 4 , mRTTUnit * 2, 0, RenderTextureFormat.ARGB32);
        }

        public void Init()
        {
            // An existing texture is reused, so later instances share one atlas texture.
            if (mRenderTexture == null)
                SetupRenderTarget(256);

            mInitialized = true;
            // The camera has one bridge, so the instance whose Init ran last is the one rendered.
            OnPreRenderBridge bridge = LExtenstion.GetOrAddComponent<OnPreRenderBridge>(Camera.main.gameObject);
            bridge.LightProj = this;
            
            mRTTAtlas = new LRenderTextureAtlas(mRenderTexture);
            mTargetPlane = new Plane(PlaneNormal, PlaneOrigin);

            if (QuadContainer == null)
                QuadContainer = transform;

            mProjections = new Dictionary<Index, Projection>();
            // The player fills column 0 across both rows (1x2 units). The enemies fill columns 1
            // to 3 of rows 0 and 1. With a unit of 256, Enemy_4 starts at (256, 256).
            SetProjection(Index.Player, 0, 0, 1, 2);
            // With NoNpc set, only the player slot exists, so SetNpc finds no slot and does
            // nothing.
            if (NoNpc == false)
            {
                SetProjection(Index.Enemy_1, 1, 0, 1, 1);
                SetProjection(Index.Enemy_2, 2, 0, 1, 1);
                SetProjection(Index.Enemy_3, 3, 0, 1, 1);
                SetProjection(Index.Enemy_4, 1, 1, 1, 1);
                SetProjection(Index.Enemy_5, 2, 1, 1, 1);
                SetProjection(Index.Enemy_6, 3, 1, 1, 1);
            }

            // A list snapshot of the projectors, used by ChangeLightPos and SetAllVisible.
            mProjectorList = mProjections.Select(x => x.Value.Projector).ToList(); 
        }

        public void Close()
        {
            mInitialized = false;
            foreach (var a in mProjections)
            {
                if(a.Value.Projector != null)
                    a.Value.Projector.Clear();
            }
            mProjections.Clear();
            mProjectorList.Clear();
        }

        private void SetProjection(Index index, int posX, int posY, int sizeX, int sizeY)
        {
            // The enum value also serves as the atlas region id: 0 for the player, 1 to 6 for the
            // enemies.
            int rt = (int)index;
            mRTTAtlas.SetRegion(rt, posX * mRTTUnit, posY * mRTTUnit, sizeX * mRTTUnit, sizeY * mRTTUnit, 16);

            var p = new LPlaneProjector();
            p.CreateQuadObject(QuadContainer, QuadMaterialTemplate, gameObject.layer);      // [goQuad ,goQuadMesh, matQuad]
            p.SetPerspectiveProjection(mTargetPlane, LightPos);           // [matProjection]
            p.SetProjectionMaterial(ProjectionMaterialTemplate, ProjectionColor);
            // Gives the quad material the atlas texture and this region's UV range, so it samples
            // only its own slot.
            mRTTAtlas.SetRegionTextureToMaterial(rt, p.QuadMaterialInstance, "ProjectionTexture", "ProjectionTextureUV");

            mProjections[index] = new Projection { RenderTargetId = rt, Source = null, Projector = p };
        }

        public void Render()
        {
            if (mInitialized == false) return;

            foreach (var a in mProjections)
            {
                if (a.Value.Source != null)
                    a.Value.Projector.UpdateProjection();
            }

            // Clears the atlas to transparent once, before any region is drawn.
            mRTTAtlas.StartRendering(new Color(0, 0, 0, 0));

            foreach (var a in mProjections)
            {
                if (a.Value.Source != null)
                {
                    mRTTAtlas.SetActiveRegion(a.Value.RenderTargetId);
                    a.Value.Projector.Render();
                }
            }
            mRTTAtlas.FinishRendering();
        }

        public void ChangeLightPos(Vector3 lightPos)
        {
            LightPos = lightPos;
            foreach (var p in mProjectorList)
                p.SetPerspectiveProjection(mTargetPlane, lightPos);
        }

        public void SetPlayer(GameObject player)
        {
            SetSource(Index.Player, player);
        }

        public void SetNpc( int index, GameObject npc )
        {
            if (index < 0) return;
            // NPC index 0 maps to Enemy_1. An index past the defined slots finds no entry and is
            // ignored.
            SetSource((Index)(index+1), npc);
        }

        private void SetSource(Index index, GameObject go)
        {
            Projection p;
            if (mProjections.TryGetValue(index, out p))
            {
                if (go != null)
                {
                    p.Source = go;
                    List<Renderer>  renList = new List<Renderer>();
                    // Only renderers that are enabled and active at this moment are kept, and
                    // trail, muffler and particle objects are skipped. Renderers enabled later are
                    // not picked up until SetSource is called again.
                    foreach( var r in go.GetComponentsInChildren<Renderer>())
                    {
                        if (r.enabled == false) continue;
                        if (r.gameObject.activeInHierarchy == false) continue;
                        if (r.gameObject.GetComponent<GunTrailEffect>() != null) continue;
                        if (r.gameObject.GetComponent<GunMuffler>() != null) continue;
                        if (r.gameObject.GetComponent<ParticleSystem>() != null) continue;
                        renList.Add(r);
                    }
                    p.Projector.SetRenderList( renList.ToArray(), go.GetComponentInChildren<LSphereBounds>());
                }
                else
                {
                    p.Source = null;
                    // Clearing the source also empties the render list, so Render skips this slot.
                    p.Projector.SetRenderList(null, null);
                }
            }

        }

        // for debug
        public void SetAllVisible(bool visible)
        {
            foreach (var p in mProjectorList)
            {
                p.SetVisible(visible);
            }
        }

    }

    class OnPreRenderBridge : MonoBehaviour
    {
        public GunLightProjection LightProj;
        void OnPreRender()
        {
            if( LightProj != null )
                LightProj.Render();
        }
    }


}
