/*
 * Shows a confirmation popup that compares the current and next level of either a gun or a player
 * advance, and runs the caller's callback on confirm. Each Show method stores the callback, sets
 * up the radio and buttons, switches to the matching panel and fills items for level and level +
 * 1. The gun variant also builds two linked model viewers. Confirm closes the popup before
 * invoking the callback, while cancel goes through back-button handling.
 */
using System;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunUpgradePopupUI : GunUIBase
    {
        Action mOnConfirm;
        GunRadioUI mTypeBase;
        GunModelViewer mLeftViewer;
        GunModelViewer mRightViewer;

        void Init()
        {
            // Index 0 is the weapon panel and index 1 the ability panel, matching the Change calls
            // below.
            mTypeBase = new GunRadioUI(gameObject, new[] { "Upgrade_Weapon", "Upgrade_Ability" });

            this.ButtonAction("Button/Confirm/Background", OnConfirmButton);
            this.ButtonAction("Button/Cancel/Background", OnCancelButton);
        }

        public void ShowGunUpgradePopup(string gunKey, Action onConfirm)
        {
            mOnConfirm = onConfirm;

            Init();

            var go = mTypeBase.Change(0); // to Weapon

            int level = Gun.Account.GetGunLevel(gunKey);

            GunUpgradeUI.SetWeaponItem(gunKey, level, go.FindChild("Current_Weapon/Weapon_Unit"), false);
            GunUpgradeUI.SetWeaponItem(gunKey, level + 1, go.FindChild("Next_Weapon/Weapon_Unit"), true);

            mLeftViewer = new GunModelViewer(go.FindChild("Current_Weapon/ModelViewer"));
            mRightViewer = new GunModelViewer(go.FindChild("Next_Weapon/ModelViewer"));

            mLeftViewer.SetGun(gunKey, level, 0);
            mRightViewer.SetGun(gunKey, level + 1, 0);

            mLeftViewer.Link(mRightViewer);
        }

        public void ShowAdvanceUpgradePopup(string advanceKey, Action onConfirm)
        {
            mOnConfirm = onConfirm;

            Init();

            var go = mTypeBase.Change(1); // to Ability

            int level = Gun.Account.GetPlayerAdvanceLevel(advanceKey);

            GunUpgradeUI.SetAbilityItem(advanceKey, level, go.FindChild("Ability_Current"), false);
            GunUpgradeUI.SetAbilityItem(advanceKey, level + 1, go.FindChild("Ability_Next"), true);
        }

        void OnConfirmButton()
        {
            Gun.Assets.UISound1.Play(1f);
            Close(false);
            // The popup is closed before the callback runs, and a null callback only closes it.
            if(mOnConfirm != null) mOnConfirm();
        }

        void OnCancelButton()
        {
            OnBackButton();
        }
    }
}
