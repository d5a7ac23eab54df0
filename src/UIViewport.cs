/*
 * Every LateUpdate, projects two marker transforms through a source camera and turns their screen
 * positions into this camera's normalized viewport rect and orthographic size. The camera is
 * switched off while the top-left marker is inactive.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to a camera will make it render into a portion of the screen, specified by Top Left and Bottom Right objects.
/// </summary>

[AddComponentMenu("NGUI/UI/Viewport Camera")]

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    Camera mCam;

    private void Start ()
    {
        mCam = GetComponent<Camera>();

        if (sourceCamera == null)
        {
            sourceCamera = Camera.main;
        }
    }

    void LateUpdate ()
    {
        // If either marker is unassigned, the camera is left as it is.
        if (topLeft != null && bottomRight != null)
        {
            if (topLeft.gameObject.activeInHierarchy)
            {
                Vector3 for_tl = sourceCamera.WorldToScreenPoint(topLeft.position);
                Vector3 for_br = sourceCamera.WorldToScreenPoint(bottomRight.position);

                // Screen y grows upward, so the bottom-right point gives the rect's y. For
                // example, on a 1000x500 screen with top-left at (100,400) and bottom-right at
                // (600,100), x is 0.1, y is 0.2, width is 0.5 and height is 0.6.
                Rect rect = new Rect(for_tl.x / Screen.width, for_br.y / Screen.height,
                    (for_br.x - for_tl.x) / Screen.width, (for_tl.y - for_br.y) / Screen.height);

                // Orthographic size scales with the rect's height fraction, which is 0.6 times
                // fullSize in the example above.
                var size = fullSize * rect.height;
                if (rect != mCam.rect)
                {
                    mCam.rect = rect;
                }
                if (mCam.orthographicSize != size)
                {
                    mCam.orthographicSize = size;
                }

                mCam.enabled = true;
                return;
            }
            else
            {
                mCam.enabled = false;
            }
        }
    }
}
