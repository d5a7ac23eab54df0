/*
 * Holds the shared static state of the game: services, data, UI and the current stage objects, all
 * reached through the Gun class. Gun.Init fills most of these fields in order. GameData, MainUI,
 * Stage, Player and PlayerStat are not assigned in Init, and GameData is replaced by the dev
 * reload command.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
    public partial class Gun
    {
        /// <summary>
        /// Set by GunContext.Awake before Init runs. Coroutines and delayed calls are started on
        /// it.
        /// </summary>
        public static GunContext Context;

        public static GunAssets Assets;

        public static GunAccount Account;
        public static GunGameData GameData;
        public static GunServerComm ServerComm;
        public static GunLocalData LocalData;
        public static S_Datasheet CachedDatasheet;
        public static GunObjectPool ObjectPool;

        public static GunUIManager UIManager;
        public static GunMainUI MainUI;
        public static GunString String;
        public static GunPlatform Platform;

        public static GunUserGuide UserGuide;

        public static GunStage Stage;
        public static GunPlayer Player;
        public static PlayerStatXor PlayerStat;        
    }
}
