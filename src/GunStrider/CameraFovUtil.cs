/*
 * Sets the camera's vertical field of view so the horizontal view keeps a fixed angle on any
 * screen shape, and publishes the aspect ratio and derived scales as static values once Awake has
 * run.
 */
namespace GunStrider
{
    using IxriVo;
    using UnityEngine;

    public class CameraFovUtil : MonoBehaviour
    {
        public const float DefaultHorzFov = 34.809f;
        public static float VertFov
        {
            get;
            private set;
        }

        public static float AspectRatio
        {
            get;
            private set;
        }

        public static float LengthScale
        {
            get;
            private set;
        }

        public static float CharacterScale
        {
            get;
            private set;
        }

        void Awake()
        {
            var cam = GetComponent<Camera>();
            AspectRatio = (float)cam.pixelWidth / (float)cam.pixelHeight;
            // Converts half the horizontal angle through tan and divides by aspect; at 16:9,
            // tan(17.40°)≈0.313, /1.778≈0.176, atan≈10.0°, so about 20° vertical.
            VertFov = LMath.RadToDeg(LMath.Atan(LMath.Tan(LMath.DegToRad(DefaultHorzFov / 2f)) / AspectRatio) * 2f);
            cam.fieldOfView = VertFov;
            // Equals 1 at 16:9 and grows on narrower screens, e.g. 4:3 gives 1.333.
            LengthScale = 16f / 9f / AspectRatio;
            CharacterScale = LMath.RatioToValue(AspectRatio, 4f / 3f, 16f / 9f, 3f, 2.5f);
        }
    }
}
