/*
 * Drives the lobby screen: it wires the mode, shop, upgrade and system buttons to sounds and new
 * UI layers, keeps the gold label, name plate and displayed character in step with the account,
 * and owns the lobby music. The logo screen calls StartLobby(true) once for first-time setup;
 * returning from other screens calls it without the flag, which closes the layers above it, and
 * OnStageStart hides it again. Every frame CheckModelShape compares the locally recorded shape and
 * gun with what the model viewer shows and rebuilds only what changed.
 */
using System;
using System.Collections;
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public class GunMainUI : GunUIBase
    {
        UILabel mLabelGold;
        BgmAudio mLobbyBgm;
        GunModelViewer mModelViewer;
        EquipmentData mEquipment;

        public BgmAudio LobbyBgm { get { return mLobbyBgm; } }

        public override void Init()
        {
            mLobbyBgm = new BgmAudio("BGM/Sound_BGM_Title");
        }

        void Awake()
        {
            mLabelGold = this.FindChild<UILabel>("Gold/Label");

            ButtonAction("Button/StoryMode", OnStoryModeButton);
            ButtonAction("Button/Challenge", OnChallengeButton);
            ButtonAction("Button/Shop", OnShopButton);
            ButtonAction("Button/Upgrade", OnUpgradeButton);
            ButtonAction("Button/System/Setting", OnSettingButton);
            ButtonAction("Button/System/Achieve", OnAchieveButton);
            ButtonAction("Button/System/Friend_Invite", OnInviteButton);

            // The viewer drives the Character_Model child; EnableNameClick lets a tap on the name
            // plate lead to name changing.
            mModelViewer = new GunModelViewer(gameObject.FindChild("Character_Model"));
            mModelViewer.EnableNameClick();
        }

        public override void Close(bool immediate = false)
        {
            // Close only logs a warning, so the main UI stays open; it is hidden through SetActive
            // in OnStageStart instead.
            GunDebug.LogWarn("Attempts to close MainUI");
        }

        void OnEnable()
        {
            StartCoroutine(CheckAdvertisement());
        }

        public void StartLobby(bool fromLogo = false)
        {
            // Only the first call from the logo screen initialises advertisements and achievement
            // checks; later calls close the layers opened over this UI instead.
            if (fromLogo)
            {
                GunDebug.Log("Game Started");
                GunDebug.Log("Graphic Device : {0}", SystemInfo.graphicsDeviceType);

                GunAdvertisement.Init();
                GunAchievementChecker.Init();
            }
            else
            {
                Gun.UIManager.CloseOpenLayers(this);
            }
            SetActive(true);
            mLobbyBgm.Start();
            SetRankingIndex();
        }

        void OnStoryModeButton()
        {
            Gun.Assets.UISound1.Play();
            Gun.UIManager.AddLayer<GunStageModeUI>("StoryMode");
        }

        void OnChallengeButton()
        {
            // Challenge mode stays locked, with a buzz sound and a guide message, until its guide
            // flag is set.
            if (LocalBitFlags.Guide_RankingMode.IsOff())
            {
                Gun.Assets.BuzzSound.Play();
                GunPopupUI.MsgBox(Gun.String.Guide("RankingModeNotReady"));
            }
            else
            {
                Gun.Assets.UISound1.Play();
                Gun.UIManager.AddLayer<GunRankingModeUI>("RankingMode");
            }
        }

        void OnShopButton()
        {
            Gun.Assets.UISound1.Play();
            Gun.UIManager.AddLayer<GunShopUI>("Shop");
        }

        void OnUpgradeButton()
        {
            Gun.Assets.UISound1.Play();
            Gun.UIManager.AddLayer<GunUpgradeUI>("Upgrade");
        }

        void OnSettingButton()
        {
            Gun.Assets.UISound1.Play();
            Gun.UIManager.AddLayer<GunSettingUI>("Setting");
        }

        void OnAchieveButton()
        {
            Gun.Assets.UISound1.Play();
            Gun.UIManager.AddLayer<GunAchievementUI>("Achievement");
        }

        void OnInviteButton()
        {
            Gun.Assets.UISound1.Play();
            GunFacebook.Invite();
        }

        public void OnStageStart()
        {
            SetActive(false);
            Gun.UIManager.CloseOpenLayers(this);
            mLobbyBgm.Stop();
        }

        /// <summary>
        /// Runs on each account update and refreshes gold, user guide state, the name plate and
        /// whether the shown model wears the muffler.
        /// </summary>
        public override void OnAccountUpdated(GunAccount prevAccount)
        {
            int totalGold = Gun.Account.TotalGold;
            mLabelGold.text = totalGold.ToCommaString();

            Gun.UserGuide.OnMainUI(gameObject);
            mModelViewer.SetAccountName(Gun.Account.UserInfo.Name);

            var player = mModelViewer.CurrentPlayer;
            // Until CheckModelShape first sets a model the viewer has no player, hence the null
            // check.
            if (player != null)
            {
                player.EnableMuffler(Gun.Account.HaveMuffler());
            }
        }

        public override void LocalizeDynamic()
        {
            mModelViewer.UpdateNamePlates();
        }

        public override void OnBackButton()
        {
            var message = Gun.String.Get("Guide_Exit_Text");
            GunPopupUI.YesNo(message, () => Gun.ExitGame());
        }

        public void SetBgm(bool enable)
        {
            if (enable)
                mLobbyBgm.Start();
            else
                mLobbyBgm.Stop();
        }

        void SetRankingIndex()
        {
            var rankType = GunRankingModeUI.MyRankType;
            var friend = GunRankingModeUI.MyFriendRank;
            var global = GunRankingModeUI.MyGlobalRank;

            var rankingGo = gameObject.FindChild("Button/Challenge/Ranking");
            // A rank of zero or less means unranked and is shown as a dash.
            SetLabel(rankingGo, "Friend/Label", friend <= 0 ? "-" : friend.ToString());
            SetLabel(rankingGo, "Global/Label", global <= 0 ? "-" : global.ToString());

            var radio = new GunRadioUI(rankingGo, "Effect_Normal", "Effect_Hard");
            // The rank type is shifted down by one before selecting between the Effect_Normal and
            // Effect_Hard children.
            radio.Change((int)rankType - 1);
        }

        void Update()
        {
            CheckModelShape();
        }

        public void CheckModelShape()
        {
            // Skipped while the lobby is hidden, so the viewer is not rebuilt during a stage.
            if (gameObject.activeSelf == false)
                return;

            // Check player shape
            {
                var data = Gun.Account.GetInvenShapeData(Gun.LocalData.RecentShapeId);
                if (mEquipment.ShapeData != data)
                {
                    // Clearing GunData after a shape change makes the gun block below attach the
                    // gun to the new model in the same call, unless the gun lookup itself returns
                    // null.
                    mEquipment.ShapeData = data;
                    mEquipment.GunData = null;

                    // Direction 0 makes the old model fade out and the new one fade in without
                    // sliding.
                    var player = mModelViewer.SetPlayer(data.id, 0);
                    player.EnableMuffler(Gun.Account.HaveMuffler());
                }
            }

            // Check gun
            {
                var gunData = Gun.Account.GetInvenGunData(Gun.LocalData.RecentGunKey);
                if (mEquipment.GunData != gunData)
                {
                    mEquipment.GunData = gunData;
                    var player = mModelViewer.CurrentPlayer;
                    player.AttachedGun.Attach(gunData);
                }
            }
        }
        
        /// <summary>
        /// Asks the user guide every ten seconds whether an advertisement is available; OnEnable
        /// starts this loop again each time the component is enabled.
        /// </summary>
        IEnumerator CheckAdvertisement()
        {
            while (true)
            {
                Gun.UserGuide.CheckAdvertisementAvailable(gameObject);
                yield return new WaitForSeconds(10.0f);
            }
        }
    }
}
