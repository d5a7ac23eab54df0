/*
 * Shows a modal popup layer whose content is one of several child panels, chosen by Type. The
 * static factories add a "PopUp" layer, give its panel a fixed depth and store the type, message
 * and callbacks. Start runs later, selects the matching panel and wires its buttons, so fields set
 * on the returned popup before then still take effect. Every button path ends in Close, which runs
 * OnClose before the base close. The yes path clears OnClose first, so a single answer fires only
 * one callback.
 */
using IxriVo;
using System;
using UnityEngine;

namespace GunStrider
{
    public class GunPopupUI : GunUIBase
    {
        /// <summary>
        /// The order of these values must match the child names passed to GunRadioUI in Start,
        /// because the enum value is used as the index; Reward (3) selects "Notification_Receive".
        /// </summary>
        public enum PopupType
        {
            Message = 0,
            Clear_Condition,
            YesNo,
            Reward,
            PauseDialog,
            AdsVideo,
        }

        public enum RewardType
        {
            Gold = 0,
            BgAsset,
            Shop,
        }

        #region

        /// <summary>
        /// All three factories use this, so every popup's panel gets the same depth.
        /// </summary>
        private const int PopupPanelDepth = 200;
        public PopupType Type;
        public string Message;
        /// <summary>
        /// Close runs this on every close path except OnYesButton, which nulls it first; YesNo and
        /// VideoAds store their no/refuse callback here.
        /// </summary>
        public Action OnClose;

        public Action OnYes;

        /// <summary>
        /// Set on the first Retry tap and never reset, so later taps only play the buzz sound
        /// instead of starting the stage again.
        /// </summary>
        private bool mRetrying;

        #endregion

        public static GunPopupUI Show(PopupType type, string msg = null, Action onClose = null)
        {
            var popup = Gun.UIManager.AddLayer<GunPopupUI>("PopUp");
            popup.Panel.depth = PopupPanelDepth;
            popup.Type = type;
            popup.Message = msg;
            popup.OnClose = onClose;
            return popup;
        }

        public static GunPopupUI MsgBox(string msg, Action onClose = null)
        {
            return Show(PopupType.Message, msg, onClose);
        }

        public static GunPopupUI YesNo(string msg, Action onYes, Action onNo = null)
        {
            var popup = Gun.UIManager.AddLayer<GunPopupUI>("PopUp");
            popup.Panel.depth = PopupPanelDepth;
            popup.Type = PopupType.YesNo;
            popup.Message = msg;
            popup.OnYes = onYes;
            popup.OnClose = onNo;
            return popup;
        }

        /// <summary>
        /// Unlike the other factories, this fills its panel right away through SetVideoAdsInfo,
        /// before Start has run.
        /// </summary>
        public static GunPopupUI VideoAds(GunGameData.StageVideoAdsT videoAds, Action onAccept, Action onRefuse)
        {
            var popup = Gun.UIManager.AddLayer<GunPopupUI>("PopUp");
            popup.Panel.depth = PopupPanelDepth;
            popup.Type = PopupType.AdsVideo;
            popup.OnYes = onAccept;
            popup.OnClose = onRefuse;
            popup.SetVideoAdsInfo(videoAds);
            return popup;
        }

        void Start()
        {
            GunClickable.SetAction(this.gameObject, "Texture", OnBackButton, false, null);

            var changer = new GunRadioUI(this.gameObject
                , "Message"
                , "Clear_Condition"
                , "YesNo"
                , "Notification_Receive"
                , "PauseDialog"
                , "Ad_Video");

            // The index follows PopupType order, e.g. AdsVideo (5) selects "Ad_Video".
            // Clear_Condition and Reward have no case below, so no buttons are wired for them;
            // Reward content comes from SetReward.
            var info = changer.Change((int)Type);

            switch (Type)
            {
                case PopupType.Message:
                    SetLabel(info, "Label", Message);
                    break;

                case PopupType.PauseDialog:
                    ButtonAction(info, "Button_Home/Icon", OnHomeButton);
                    ButtonAction(info, "Button_Retry/Icon", OnRetryButton);
                    ButtonAction(info, "Button_Resume/Icon", OnResumeButton);
                    break;

                case PopupType.YesNo:
                {
                    SetLabel(info, "Label", Message);

                    ButtonAction(info, "Button/OK/Button", OnYesButton);
                    ButtonAction(info, "Button/Cancel/Button", OnNoButton);
                }
                    break;
                case PopupType.AdsVideo:
                {
                    ButtonAction(info, "Ad_Video_Button/Button", OnYesButton);
                    ButtonAction(info, "Cancel/Button", OnNoButton);
                }
                    break;
            }
        }

        public override bool FullScreenUI { get { return false; } }

        /// <summary>
        /// OnClose runs before the base close, so a No, Cancel or Resume tap triggers whatever
        /// callback the factory stored there.
        /// </summary>
        public override void Close(bool immediate = false)
        {
            if (OnClose != null)
                OnClose();

            base.Close(immediate);
        }

        void OnHomeButton()
        {
            Gun.Assets.UISound1.Play();

            Close();

            Gun.Stage.GotoLobby();
        }

        void OnResumeButton()
        {
            Gun.Assets.UISound2.Play();

            Close();

            Gun.Stage.Resume();
        }

        void OnRetryButton()
        {
            if (mRetrying)
            {
                Gun.Assets.BuzzSound.Play();
                return;
            }

            mRetrying = true;

            Gun.Assets.UISound1.Play();

            Close();

            // The current stage's start info is reused with Retry set, so the same stage starts
            // again.
            var info = Gun.Stage.StartInfo;
            info.Retry = true;
            GunStageStarter.Start(info);
        }

        public override void OnBackButton()
        {
            // In the pause dialog, the back button acts as Resume instead of using the base
            // behaviour.
            if (Type == PopupType.PauseDialog)
                this.OnResumeButton();
            else
                base.OnBackButton();
        }
        void OnYesButton()
        {
            Gun.Assets.UISound1.Play();

            if (OnYes != null)
                OnYes();

            // Cleared before Close so the no/refuse callback doesn't also run after a yes.
            OnClose = null;
            Close();
        }

        void OnNoButton()
        {
            Gun.Assets.UISound2.Play();

            Close();
        }

        public void SetReward(RewardType rewardType, string value)
        {
            var info = this.gameObject.FindChild("Notification_Receive");
            var radio = new GunRadioUI(info, "Icon/Gold_Icon", "Icon/NotGold_Icon");
            // Gold shows the gold icon (index 0); every other reward type shows the non-gold icon.
            var icon = radio.Change(rewardType == RewardType.Gold ? 0 : 1);

            string text = "Unknown", iconSprite = null, langId = null;

            switch (rewardType)
            {
                case RewardType.Gold:
                    langId = "Gold";
                    // value must be a decimal integer string; int.Parse throws otherwise.
                    text = int.Parse(value).ToCommaString();
                    break;

                case RewardType.BgAsset:
                    langId = "BgAsset";
                    text = Gun.String.BackgroundName(value);
                    // The sprite name comes from the asset id, e.g. "BG_Forest" becomes
                    // "Background_Forest".
                    iconSprite = value.Replace("BG_", "Background_");
                    break;

                case RewardType.Shop:
                    langId = "Shop_" + value;
                    text = Gun.String.ShopItem(value, "Title");
                    iconSprite = "Icon_Shop_" + value;
                    break;
            }

            // Gold leaves iconSprite null, so the gold icon keeps its existing sprite.
            if (iconSprite != null)
                SetSprite(icon, string.Empty, iconSprite);

            // Each defined RewardType sets langId, so the labels are skipped only for an
            // out-of-range value. For a Shop item "X", the keys are "Popup_Reward_Shop_X" and
            // "Popup_Reward_Shop_X_Desc".
            if (langId != null)
            {
                var label = Gun.String.Get("Popup_Reward_" + langId, new LStringParam("reward", text));
                var desc = Gun.String.Get("Popup_Reward_" + langId + "_Desc", new LStringParam("reward", text));
                SetLabel(info, "Reward_Label", label);
                SetLabel(info, "Description_Label", desc);
            }
        }

        public void SetVideoAdsInfo(GunGameData.StageVideoAdsT videoAds)
        {
            var info = this.gameObject.FindChild("Ad_Video");
            SetSprite(info, "Icon", videoAds.icon);
            SetLabel(info, "Description_Label", Gun.String.VideoAds(videoAds.id));
            SetSprite(info, "Icon", videoAds.icon);
            SetSprite(info, "Ad_Video_Button/Icon", videoAds.icon);
            // The first stat string is shown in parentheses, so the list must have at least one
            // entry.
            var reward = StatHelper.GetStatList(videoAds, "ffffff");
            SetLabel(info, "Ad_Video_Button/Reward_Label", string.Format("({0})", reward[0]));
        }
    }
}
