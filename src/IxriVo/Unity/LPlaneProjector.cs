/*
 * Draws a set of renderers through a perspective projection from a point onto a plane, and places
 * a flat quad in front of the plane to receive the result. CreateQuadObject must run first, since
 * SetVisible and later steps use the quad renderer. SetProjectionMaterial must come before
 * SetRenderList, which copies its template into one material per renderer for a command buffer.
 * Each frame, UpdateProjection fits the frustum to the sphere bounds and places the quad, then
 * Render pushes per-renderer matrices and executes the buffer. Clear destroys what these methods
 * created.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace IxriVo.Unity {

    /// <summary>
    /// Create a quad to simulate plane projection
    /// </summary>
    public class LPlaneProjector
    {
        /// <summary>
        /// Per-projector copy of the template passed to CreateQuadObject; null until that call.
        /// </summary>
        public Material QuadMaterialInstance
        {
            get
            {
                return mQuadMaterial;
            }
        }
        /// <summary>
        /// Builds a unit quad spanning -0.5 to 0.5 in local X and Y at the parent's origin, which
        /// UpdateProjection later moves, turns and scales. The renderer starts disabled, and a
        /// layer of 0 leaves the object's default layer.
        /// </summary>
        public void CreateQuadObject(Transform parent, Material quadMaterialTemplate, int layer = 0)
        {
            var quadObj = new GameObject("PlaneProjQuad");
            var quadTm = quadObj.transform;
            quadTm.SetParent(parent);
            quadTm.localPosition = new Vector3(0, 0, 0);
            mQuadTm = quadTm;

            var mesh = new Mesh();
            // Vertex order is bottom-left, top-left, bottom-right, top-right; the index list 0,1,2
            // and 2,1,3 and both UV tables follow it.
            mesh.vertices = new Vector3[]
                {
                    new Vector3(-0.5f, -0.5f, 0),
                    new Vector3(-0.5f ,0.5f, 0),
                    new Vector3( 0.5f, -0.5f , 0),
                    new Vector3( 0.5f, 0.5f , 0)
                };

            //only do uv calculation in shader
            if (LUnityConst.UVStartAtTop)
            {
                mesh.uv = new Vector2[]
                {
                    new Vector2(0, 1),
                    new Vector2(0, 0),
                    new Vector2(1, 1),
                    new Vector2(1, 0)
                };
            }
            else
            {
                // LUnityConst.UVStartAtTop is false as shown, so this bottom-origin table is the
                // one used.
                mesh.uv = new Vector2[]
                {
                    new Vector2(0, 0),
                    new Vector2(0, 1),
                    new Vector2(1, 0),
                    new Vector2(1, 1)
                };
            }
            mesh.triangles = new int[]
                {
                    0,1,2,
                    2,1,3
                };

            MeshFilter mf = quadObj.AddComponent<MeshFilter>();
            mf.mesh = mesh;
            mQuadMesh = mesh;

            mQuadRenderer = quadObj.AddComponent<MeshRenderer>();
            mQuadRenderer.shadowCastingMode = ShadowCastingMode.Off; 
            mQuadRenderer.receiveShadows = false;
            mQuadRenderer.useLightProbes = false;
            mQuadRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            mQuadRenderer.enabled = false;

            // Copied so that the PivotUV written on each update changes only this quad and not the
            // shared template.
            mQuadMaterial = new Material(quadMaterialTemplate);
            mQuadRenderer.material = mQuadMaterial;

            if(layer != 0)
                quadObj.SetLayerRecusively(layer);
        }

        /// <summary>
        /// mNearZ is the signed distance from the origin to the plane, positive on the side the
        /// normal points to, and its sign later selects the projection sign. Forward is the reverse
        /// of the normal, so from the front side it faces the plane.
        /// </summary>
        public void SetPerspectiveProjection(Plane targetPlane, Vector3 projectOrigin)
        {
            mProjectOrigin = projectOrigin;

            mNearZ = targetPlane.GetDistanceToPoint(projectOrigin);
            //Compare distance between origin and target plane to
            // determine whether project from front face or back face
            mForward = -targetPlane.normal;
        }

        public void SetProjectionMaterial(Material projectionMaterialTemplate, Color projectionColor)
        {
            mProjectionMaterialTemplate = projectionMaterialTemplate;
            mProjectionColor = projectionColor;
        }

        /// <summary>
        /// Needs SetProjectionMaterial first, because building the buffer copies that template. A
        /// null list keeps the old buffer and materials but hides the quad.
        /// </summary>
        public void SetRenderList(Renderer[] renderList, LSphereBounds sphereBounds)
        {
            mRenderList = renderList;
            mSphereBounds = sphereBounds;
            if(mRenderList != null)
            {
                CreateCommandBuffer();
            }

            SetVisible(mVisible);
        }

        bool mVisible = true;
        public void SetVisible(bool visible)
        {
            mVisible = visible;
            // The quad shows only when a render list and bounds are both set and visibility is on.
            mQuadRenderer.enabled = mRenderList != null && mSphereBounds != null && mVisible;
        }

        /// <summary>
        /// Does nothing until bounds are set. The view's up axis points from the origin toward the
        /// pivot and is flipped when the origin is behind the plane. Crossing it with forward gives
        /// right, and crossing back gives an up exactly perpendicular to forward.
        /// </summary>
        public void UpdateProjection()
        {
            if (mSphereBounds == null)
                return;

            float sign = mNearZ < 0 ? -1 : 1;
            //Project orgin face to camera, caculate its bounds
            Vector3 viewPos = mSphereBounds.GetPivotPos();
            Vector3 upward = (viewPos - mProjectOrigin) * sign;

            Vector3 rightward = Vector3.Cross( upward, mForward).normalized;
            Vector3 ajustedUp = Vector3.Cross( mForward, rightward);

            mWorldToView = WorldToViewMatrix(mProjectOrigin, mForward, ajustedUp, rightward);

            // The sphere bounds are taken in view space. Corners 0, 3, 4 and 7 pass through
            // DivideByZ(mNearZ) into viewPortBound, whose Min and Max become the left-bottom and
            // right-top of the off-center frustum.
            LBoundBox bounds = mSphereBounds.GetBounds(mWorldToView);
            LBoundBox viewPortBound = LBoundBox.Empty();
            viewPortBound.Add( bounds.Corner(0).DivideByZ(mNearZ));
            viewPortBound.Add( bounds.Corner(3).DivideByZ(mNearZ));
            viewPortBound.Add( bounds.Corner(4).DivideByZ(mNearZ));
            viewPortBound.Add( bounds.Corner(7).DivideByZ(mNearZ));
            mViewToProj = OffCenterProjectionMatrix(viewPortBound.Min, viewPortBound.Max, mNearZ, sign);

            // Composite world-to-clip matrix read by TransformToUV and Render, so UpdateProjection
            // must run before either of them.
            mWorldToProj = mViewToProj * mWorldToView;

            UpdateQuadTransform(viewPortBound, ajustedUp);

            var uv = TransformToUV(viewPos);

            mQuadMaterial.SetVector(LUnityConst.Property_PivotUV, (Vector3)uv);
        }

        /// <summary>
        /// Rows hold right, up and forward, so the upper 3x3 turns world directions into view axes.
        /// Column 3 is still zero here, so MultiplyPoint3x4 gives the rotated position, and its
        /// negation moves viewPos to zero: with identity axes and viewPos (0,0,5), the translation
        /// is (0,0,-5).
        /// </summary>
        static Matrix4x4 WorldToViewMatrix(Vector3 viewPos, Vector3 viewForward, Vector3 viewUpward, Vector3 viewRightward)
        {
            Matrix4x4 result = new Matrix4x4();
            result.SetRow(0, viewRightward);
            result.SetRow(1, viewUpward);
            result.SetRow(2, viewForward);
            result.m33 = 1;

            var trans = -result.MultiplyPoint3x4(viewPos);
            result.SetColumn(3, trans);

            result.m33 = 1;

            return result;
        }

        /// <summary>
        /// Only m00, m02, m11, m12 and m32 are set, so w is sign times view z and no depth is
        /// written. Example: corners (-1,-1) and (1,1), nearZ 2 and sign 1 give m00 = 2 and m02 =
        /// 0; the view point (0.5,0,4) maps to x = 1, w = 4, which is 0.25 after the divide.
        /// </summary>
        static Matrix4x4 OffCenterProjectionMatrix(LVector3 leftBottom, LVector3 rightTop, float nearZ, float sign = 1)
        {
            /*We use unity inverse perspective matrix
             float f = _FarClip, n = _NearClip;
             mat4x4 proj = {  2*n/width, 0, (left+right)/(left-right), 0,
                                        0, 2*n/height, (bottom+top)/(bottom-top), 0,
                                        0, 0, (f+n)/(n-f), 2*f*n/(n-f),
                                        0, 0, -1, 0};
             */
            //This is equivalent to normal perspective when swap left/right bottom/top
            return new Matrix4x4
            {
                m00 = sign * 2.0f * nearZ / (rightTop.X - leftBottom.X),
                m02 = sign * (leftBottom.X + rightTop.X) / (leftBottom.X - rightTop.X),
                m11 = sign * 2.0f * nearZ / (rightTop.Y - leftBottom.Y),
                m12 = sign * (leftBottom.Y + rightTop.Y) / (leftBottom.Y - rightTop.Y),
                m32 = sign * 1
            };
        }

        /// <summary>
        /// MultiplyPoint divides by w, giving -1..1 across the frustum, and the next step maps that
        /// to 0..1: x = -1 becomes 0 and x = 0 becomes 0.5.
        /// </summary>
        public Vector2 TransformToUV(Vector3 pos)
        {
            Vector2 uv = mWorldToProj.MultiplyPoint(pos);
            uv = (uv + Vector2.one) * 0.5f;

            if (LUnityConst.UVStartAtTop)
                uv.y = 1 - uv.y;

            return uv;
        }

        /// <summary>
        /// Places the quad at the centre of the projected bound, 0.01 short of the plane toward the
        /// origin in view space, then converts back to world. The rotation aligns the quad's Z with
        /// forward, and scaling the unit mesh by the bound's X and Y size makes it cover the bound.
        /// </summary>
        void UpdateQuadTransform(LBoundBox projectedBound, Vector3 upward)
        {
            var viewPortToWorld = mWorldToView.inverse;
            
            float frontZ = mNearZ - 0.01f;
            Vector3 center = projectedBound.Center;
            
            center.z = frontZ;
            mQuadTm.position = viewPortToWorld.MultiplyPoint3x4(center);
            
            mQuadTm.rotation = Quaternion.LookRotation(mForward, upward);

            mQuadTm.localScale = projectedBound.Size.XY1;
        }

        /// <summary>
        /// Reuses one buffer and one material list, destroying the previous materials before the
        /// rebuild. Each renderer gets its own material, stored at the same index as the renderer
        /// because Render relies on that pairing. Each renderer is drawn once per entry of its
        /// sharedMaterials, so every submesh is covered.
        /// </summary>
        void CreateCommandBuffer()
        {
            if (mCmdBuffer == null)
            {
                mCmdBuffer = new CommandBuffer();
            }

            if (mProjectionMaterials == null)
            {
                mProjectionMaterials = new List<Material>();
            }

            mCmdBuffer.Clear();
            for (int r = 0; r < mProjectionMaterials.Count; ++r)
            {
                Object.Destroy(mProjectionMaterials[r]);
            }

            mProjectionMaterials.Clear();

            for(int i=0; i < mRenderList.Length; ++i)
            {
                var r = mRenderList[i];

                var projMaterial = new Material(mProjectionMaterialTemplate);
                
                projMaterial.SetColor( LUnityConst.Property_ProjectionColor , mProjectionColor);
                
                mProjectionMaterials.Add(projMaterial);

                int numMaterials = r.sharedMaterials.Length;

                for (int j = 0; j < numMaterials; ++j)
                {
                    mCmdBuffer.DrawRenderer(r, projMaterial, j);
                }
            }
        }

        /// <summary>
        /// Skips all work while the quad is disabled. Skinned renderers use the root bone's
        /// position and rotation at unit scale as local-to-world, and others use the renderer's own
        /// matrix. Each material gets an object-to-clip matrix, then the buffer executes at once.
        /// </summary>
        public void Render()
        {
            if (mRenderList == null || mQuadRenderer.enabled == false)
                return;

            for (int i = 0; i < mRenderList.Length; ++i)
            {
                var rd = mRenderList[i];
                var mat = mProjectionMaterials[i];

                Matrix4x4 localToWorld;

                var skinRd = rd as SkinnedMeshRenderer;
                if (skinRd != null)
                {
                    localToWorld = Matrix4x4.TRS(skinRd.rootBone.position , skinRd.rootBone.rotation , Vector3.one);
                }
                else
                {
                    localToWorld = rd.localToWorldMatrix;
                }

                var skinMat = mWorldToProj * localToWorld;
                mat.SetMatrix(LUnityConst.Property_ProjectionMatrix, skinMat);
            }

            Graphics.ExecuteCommandBuffer(mCmdBuffer);
        }

        public Transform QuadObject { get { return mQuadTm; } }

        /// <summary>
        /// Destroys the per-renderer materials, the quad material and the mesh, disposes the
        /// buffer, and removes the quad object through LExtenstion.Destroy.
        /// </summary>
        public void Clear()
        {
            if(mProjectionMaterials != null)
                for (int r = 0; r < mProjectionMaterials.Count; ++r)
                {
                    Object.Destroy(mProjectionMaterials[r]);
                }
            if (mQuadMaterial != null)
                Object.Destroy(mQuadMaterial);
            if (mQuadMesh != null)
                Object.Destroy(mQuadMesh);
            if (mCmdBuffer != null)
                mCmdBuffer.Dispose();

            if(mQuadTm != null)
                LExtenstion.Destroy(mQuadTm.gameObject);
        }

        Transform mQuadTm;
        MeshRenderer mQuadRenderer;
        Mesh mQuadMesh;

        Renderer[] mRenderList;

        Material mProjectionMaterialTemplate;
        Color mProjectionColor;
        List<Material> mProjectionMaterials;
        Material mQuadMaterial;
        
        /// <summary>
        /// Set by UpdateProjection; mWorldToProj is mViewToProj times mWorldToView.
        /// </summary>
        Matrix4x4 mWorldToView, mViewToProj;
        Matrix4x4 mWorldToProj;
        Vector3 mForward;
        Vector3 mProjectOrigin;

        /// <summary>
        /// Signed distance from the project origin to the plane, set by SetPerspectiveProjection.
        /// </summary>
        float mNearZ;

        LSphereBounds mSphereBounds;

        CommandBuffer mCmdBuffer;
    }
}
