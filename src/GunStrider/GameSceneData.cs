/*
 * Holds scene-wide static state. Init creates the NpcContainer and Transient root objects and
 * records the main camera's pose, ResetTransient swaps the Transient root for a new empty one, and
 * the SetTransient extensions reparent objects under whichever Transient root is current.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider
{
/// <summary>
/// 씬내에서 재사용되는 정보들
/// </summary>
public class GunSceneData {
    public static Transform NpcContainer;
    public static Transform Transient;

    public static Vector3 ViewCameraPos;
    public static Quaternion ViewCameraRot;

    public static Vector3[] SpawnPoint = new Vector3[]{
		new Vector3( -2.57f, 0f, -2.33f),
		new Vector3( -3.729f, 0f, -0.358f),		//	spawn() 포지션을 하드코딩상태로 유지시켜준다.
		new Vector3( -3.59f, 0f, 2f),
		new Vector3( 2.67f, 0f, -2.29f),
		new Vector3( 3.74f, 0f, -0.52f),
		new Vector3( 3.72f, 0f, 2.02f),
	};

	public static Vector3[] OutsidePoint = new Vector3[]{
		new Vector3(-3.73f, 0f, -3.38f),
		new Vector3(-4.75f, 0f, -0.46f),
		new Vector3(-5.48f, 0f, 2.7f),
		new Vector3(3.8f, 0f, -3.26f),
		new Vector3(4.69f, 0f, -0.65f),
		new Vector3(5.52f, 0f, 2.72f)
	}; 

	public static Vector3 PlayerPos = new Vector3 (0f, 0f, 0f);


    public static void Init() {
        NpcContainer = new GameObject("NpcContainer").transform;
        Transient = new GameObject("Transient").transform;

        // Camera.main must resolve to a camera when Init runs.
        ViewCameraPos = Camera.main.transform.position;
        ViewCameraRot = Camera.main.transform.rotation;
    }

    public static void ResetTransient() {
        // Before Init has run, Transient is null, so this does nothing.
        if (Transient != null) {
            Transient.gameObject.Destroy();
            Transient = new GameObject("Transient").transform;
        }
    }
}

public static class GunSceneDataExt {
    
    public static void SetTransient( this GameObject go) {
        go.transform.SetTransient();
    }
    public static void SetTransient( this Transform tm) {
        // worldPositionStays is false, so local position, rotation and scale are kept as offsets
        // under Transient; if Transient is null, the object goes to the scene root.
        tm.SetParent( GunSceneData.Transient, false);
    }
}
}
