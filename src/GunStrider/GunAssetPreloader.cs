using UnityEngine;
using IxriVo;

namespace GunStrider
{
    /// <summary>
    /// Loads ahead what a stage start instantiates for the player's recent shape and background,
    /// so the first stage has no load stall.
    /// </summary>
    public static class GunAssetPreloader
    {
        public static void Preload()
        {
            var shapeId = Gun.LocalData.RecentShapeId.IsEmpty() ? "PC_Male" : Gun.LocalData.RecentShapeId;
            var bgId = Gun.LocalData.RecentBackgroundAsset.IsEmpty() ? Gun.GameData.BackgroundList.GetDefaultBackground() : Gun.LocalData.RecentBackgroundAsset;
            var paths = new[]
            {
                "Player/" + shapeId, "Player/PlayerTouchBox", "Effect/FxStun", "Effect/FXEye",
                "Background/" + bgId + "_0", "Background/BulletBgCylinder",
            };
            foreach (var path in paths)
            {
                Resources.Load<GameObject>(path);
            }
        }
    }
}
