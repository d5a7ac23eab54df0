/*
 * Builds the game's shared services once at startup and stores them in the static fields of the
 * partial Gun class, then hands control to the UI manager. Init runs in a fixed order.
 * GunDebug.Init comes first because GunLocalDataSerializer.Load logs through GunDebug when it has
 * to create fresh data. UIManager.StartGame runs last, after every service it might read is in
 * place. Gun.Context must already be set, since the components are added to its game object.
 */
using UnityEngine;
using System;
using System.IO;
using IxriVo.Unity;

namespace GunStrider
{
    public partial class Gun
    {
        public static void Init()
        {
            var obj = Context.gameObject;
            GunDebug.Init();
            LUnityConst.Touch();

            Assets = obj.GetComponent<GunAssets>();
            ServerComm = obj.AddComponent<GunServerComm>();
            Platform = GunPlatform.Create();
            UserGuide = new GunUserGuide();
            LocalData = GunLocalDataSerializer.Load();
            CachedDatasheet = GunUtil.LoadCachedDatasheet();
            Account = new GunAccount();
            UIManager = obj.AddComponent<GunUIManager>();
            String = new GunString();
            ObjectPool = new GunObjectPool();
            GunSceneData.Init();
            IxriVo.Unity.LAndroidIxriVo.Init();
            IxriVo.Unity.LAudioBypass.Init(4);
            UIManager.StartGame();
        }

        public static void ExitGame()
        {
            Application.Quit();           
        }
    }
}
