/*
 * Hands out a fixed ring of meshes in turn, each with an optional vertex array of a set length, so
 * a caller can fill one while earlier ones are still in use. Get advances the index and wraps to
 * 0, and Peek returns the last mesh handed out, or null before any Get.
 */
using UnityEngine;

namespace IxriVo.Unity
{

    public class LRRMesh
    {
        public LRRMesh(int count, int vertices = 0)
        {
            mMeshes = new Mesh[count];
            for(int i=0; i<count; i++)
            {
                mMeshes[i] = new Mesh();
            }

            if(vertices > 0)
            {
                mVertices = new Vector3[count][];
                for(int i=0; i < count; i++)
                {
                    mVertices[i] = new Vector3[vertices];
                }
            }

            mCurrent = -1;
        }

        public Mesh Get()
        {
            mCurrent++;
            if (mCurrent >= mMeshes.Length)
                mCurrent = 0;
            return mMeshes[mCurrent];
        }

        /// <summary>
        /// Valid only when the constructor got a vertices count above 0, since otherwise no arrays
        /// exist.
        /// </summary>
        public Mesh Get(out Vector3[] vertices)
        {
            mCurrent++;
            if (mCurrent >= mMeshes.Length)
                mCurrent = 0;
            vertices = mVertices[mCurrent];
            return mMeshes[mCurrent];
        }

        public Mesh Peek()
        {
            if (mCurrent < 0)
                return null;
            return mMeshes[mCurrent];
        }
        Mesh[] mMeshes;
        Vector3[][] mVertices;

        int mCurrent;
    }
}
