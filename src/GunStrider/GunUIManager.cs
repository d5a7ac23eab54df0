/*
 * Keeps a stack of NGUI panel layers under the "Layers" root and decides their draw order, their
 * visibility and which one receives the back button. StartGame must run first: it finds the camera
 * and roots, hides objects already placed in the scene, builds the fade and wait overlays and
 * pushes the Hud, MainUI and Logo layers. Each added layer gets a panel depth one above the
 * current top. A full-screen layer hides the layers beneath it until its removal restores them.
 * Account updates, localization and the per-frame countdown of the wait overlay are passed from
 * here to the layers and overlays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunUIManager : MonoBehaviour
    {
        /// <summary>
        /// Shows the wait object while blocked, and shows its "Loading" child only once the block
        /// has lasted LoadingMsgSec seconds of Tick calls.
        /// </summary>
        public class Waiting
        {
            const float LoadingMsgSec = 2;

            GameObject mWaitObj;
            GameObject mLoading;
            float mLoadingMsgTime;

            public Waiting(GameObject go)
            {
                mWaitObj = go;
                mLoading = go.FindChild("Loading");
                // Localizes first and then unblocks, so both objects start hidden and the timer
                // starts at zero.
                Localize();
                Unblock();
            }
            public void Localize()
            {
                var label = mLoading.FindChild<UILabel>("Label");
                label.text = Gun.String.Get("System_Waiting");
            }
            public void Block(float yOffset)
            {
                mWaitObj.SetActive(true);
                mWaitObj.transform.localPosition = new Vector3(0, yOffset, 0);
                mLoading.SetActive(false);
                // Each Block restarts the delay, and the message appears after about 120 frames at
                // 60 fps.
                mLoadingMsgTime = LoadingMsgSec;
            }
            public void Tick()
            {
                // A zero timer means idle, so once the message is shown or Unblock has run,
                // further ticks do nothing.
                if (mLoadingMsgTime > 0)
                {
                    mLoadingMsgTime -= Time.deltaTime;
                    if (mLoadingMsgTime <= 0) mLoading.SetActive(true);
                }
            }
            public void Unblock()
            {
                mWaitObj.SetActive(false);
                mLoading.SetActive(false);
                // Zeroing the timer stops a pending countdown from showing the message after the
                // block ends.
                mLoadingMsgTime = 0;
            }
        }

        /// <summary>
        /// Drives a fade texture whose alpha is the fade amount, and turns the object off when it
        /// is almost transparent.
        /// </summary>
        public class Fading
        {
            UITexture mTexture;
            /// <summary>
            /// Starts at -1 so that the constructor's SetAmount(0) passes the equality check and
            /// really applies alpha 0 and deactivates the texture.
            /// </summary>
            float mAmount = -1;
            public Fading(UITexture texture)
            {
                mTexture = texture;
                SetAmount(0);
            }
            public void SetFadeColor(Color color)
            {
                mTexture.color = color;
                // Assigning the color also sets the widget's alpha, so the current fade amount is
                // put back right after.
                mTexture.alpha = mAmount;
            }
            public void SetAmount(float a)
            {
                if (a == mAmount) return;
                mAmount = a;
                mTexture.alpha = mAmount;
                // Amounts at or below 0.01 switch the object off: 0.005 hides it, while 0.02 keeps
                // it drawn at alpha 0.02.
                mTexture.gameObject.SetActive(mAmount > 0.01f);
            }
        }



        /// <summary>
        /// Ordered bottom to top; the last entry is TopLayer.
        /// </summary>
        List<GunUIBase> mLayers;
        Transform mLayerRoot;
        Camera mUICamera;

        Fading mFading;
        public Fading Fader { get { return mFading; } }

        Waiting mWaiting;
        public Waiting Waiter { get { return mWaiting; } }


        #region ### Load / Unload ###

        public void StartGame()
        {
            var nguiRoot = GameObject.Find("NGUI");
            mUICamera = nguiRoot.FindChild<Camera>("Camera");
            mLayerRoot = nguiRoot.FindChild<Transform>("Layers");
            mLayers = new List<GunUIBase>();

            // Deactivates objects already under the Layers root, so only layers created by
            // AddLayer are shown.
            HideExistingLayer();

            var topMost = nguiRoot.FindChild("TopMostLayer");
            mFading = new Fading(topMost.FindChild<UITexture>("Fading"));
            mWaiting = new Waiting(topMost.FindChild("Waiting"));

            // These are pushed bottom to top onto an empty stack, so their panel depths come out
            // as 1, 2 and 3, and Logo ends up on top.
            AddLayer<GunHudUI>("Hud");
            AddLayer<GunMainUI>("MainUI");
            AddLayer<GunLogoUI>("Logo");

            Gun.MainUI = GetLayer<GunMainUI>();

            GunAccountEvents.OnAccountUpdated += OnAccountUpdated;
        }

        public GunUIBase TopLayer
        {
            get
            {
                if (mLayers.Count == 0) return null;
                return mLayers[mLayers.Count - 1];
            }
        }

        public T AddLayer<T>(string prefabName) where T : GunUIBase
        {
            var go = LUtil.Instantiate("NGUI/" + prefabName);
            go.SetActive(true);
            T ui = go.AddComponent<T>();

            GunUIBase prevTopLayer = TopLayer;

            // For example, a top layer at depth 3 gives the new panel depth 4, and the first layer
            // gets depth 1.
            int prevDepth = prevTopLayer != null ? prevTopLayer.Panel.depth : 0;
            ui.Panel = ui.GetComponent<UIPanel>();
            ui.Panel.depth = prevDepth + 1;
            ui.transform.SetParent(mLayerRoot, false);

            ui.LocalizeStatic();
            // The layer is pushed before Init, so it is already TopLayer during Init. It is also
            // pushed before ShowBeneathLayers, whose walk starts one below the top and so skips
            // the new layer.
            mLayers.Add(ui);

            ui.Init();

            if (ui.FullScreenUI == true)
            {
                ShowBeneathLayers(false);
            }

            return ui;
        }

        public void RemoveLayer(GunUIBase layer, bool immediate)
        {
            // Layers beneath are restored only for a full-screen top layer removed without
            // immediate. This runs while the layer is still in the list, so the walk one below the
            // top reaches the layers under it.
            if (TopLayer == layer && layer.FullScreenUI == true && !immediate)
            {
                ShowBeneathLayers(true);
            }
            mLayers.Remove(layer);
        }

        void ShowBeneathLayers(bool visible)
        {
            // Walks down from just under the top and stops after the first full-screen layer,
            // which is itself toggled. For layers A, B(full), C, D(full), adding D hides C and B
            // and leaves A untouched.
            for (int iLayer = mLayers.Count - 2; iLayer >= 0; --iLayer)
            {
                var ui = mLayers[iLayer];
                ui.SetActive(visible);
                if (ui.FullScreenUI == true) break;
            }
        }

        public void CloseOpenLayers(GunUIBase until)
        {
            // Closes layers from the top down and stops at until, which stays open. A null until,
            // or one not in the stack, closes every layer.
            for (int iLayer = mLayers.Count - 1; iLayer >= 0; --iLayer)
            {
                if (mLayers[iLayer] == until) break;
                mLayers[iLayer].Close(true);
            }
        }

        public T GetLayer<T>() where T : GunUIBase
        {
            // Returns the topmost layer of type T or of a subclass, or null when there is none.
            for (int iLayer = mLayers.Count - 1; iLayer >= 0; --iLayer) 
            {
                T ui = mLayers[iLayer] as T;
                if (ui != null) return ui;
            }
            return null;
        }

        public bool IsValid(GunUIBase layer)
        {
            return mLayers.Contains(layer);
        }

        public void OnBackButton()
        {
            for (int iLayer = mLayers.Count - 1; iLayer >= 0; --iLayer)
            {
                var ui = mLayers[iLayer];
                // Only the topmost layer with its own object active gets the press, so layers
                // hidden by a full-screen layer are skipped.
                if (ui.gameObject.activeSelf == true) // Skip if the UI is invisible
                {
                    ui.OnBackButton();
                    break;
                }
            }
        }

        #endregion


        #region ### Localization ###

        public void Localize(GunUIBase layer)
        {
            Localize(layer.gameObject);
        }

        public void Localize(GameObject go)
        {
            if (!Gun.String.IsTableReady) return;

            var font = Gun.String.Font;

            var labels = go.GetComponentsInChildren<UILabel>(true/*include inactive*/);
            foreach (var label in labels)
            {
                LocalizeId loc = label.GetComponent<LocalizeId>();
                if (loc != null && loc.Id.IsValid())
                {
                    var text = Gun.String.Get(loc.Id);
                    // A null lookup leaves the label's current text.
                    if (text != null) label.text = text + loc.Append;
                }

                // Labels with no LocalizeId also get the current font.
                if (loc == null || !loc.KeepFont) // If KeepFont == true, never change the font
                {
                    if (label.trueTypeFont != font) label.trueTypeFont = font;
                }
            }
        }

        public void ReapplyLocalization()
        {
            // Goes bottom to top and applies static then dynamic text for each layer.
            for (int iLayer = 0; iLayer < mLayers.Count; ++iLayer)
            {
                mLayers[iLayer].LocalizeStatic();
                mLayers[iLayer].LocalizeDynamic();
            }

            if (mWaiting != null) mWaiting.Localize();
        }

        #endregion


        #region ### Functions ###

        public Camera UICamera { get { return mUICamera; } }

        void HideExistingLayer()
        {
            foreach (var go in mLayerRoot.gameObject.Children())
            {
                go.SetActive(false);
            }
        }

        #endregion


        void OnAccountUpdated(GunAccount prevAccount)
        {
            // Passes the previous account to every layer, starting at the top.
            for (int iLayer = mLayers.Count - 1; iLayer >= 0; --iLayer)
            {
                var ui = mLayers[iLayer];
                ui.OnAccountUpdated(prevAccount);
            }
        }

        void Update()
        {
            // Relies on StartGame having created mWaiting.
            mWaiting.Tick();
        }

        public void BlockUI(float yOffset = 0)
        {
            mWaiting.Block(yOffset);
        }
        public void UnblockUI()
        {
            mWaiting.Unblock();
        }
    }

}
