/*
 * Provides a developer command panel that stays hidden until unlocked. Five clicks on the version
 * label show a code entry. The entered number is sent to the server, whose reply turns dev mode on
 * or off. On first activation, reflection gathers every static member of GunDevCommand tagged with
 * DevCommandAttribute. Methods become one-shot buttons, and bool properties become toggles with
 * check marks. Toggle states are saved to PlayerPrefs as a Base64 list of the names set to true,
 * and restored before the buttons are built. GunDevCommand holds the commands themselves. Most of
 * them forward a named command to the server through SendDev.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
    public class GunDevPanel : MonoBehaviour
	{
		public static GunDevPanel Inst;

		void Start()
		{
			// Enforces a single instance: a second panel starting in the scene throws, and Inst
			// always points to the first one.
			if (Inst != null)
				throw new Exception();
			Inst = this;
			GunClickable.SetAction(gameObject, "Button", () => ShowPanel());
		}

		public void SetActive(bool active)
		{
			mActive = active;
            var button = gameObject.FindChild("Button");
            button.SetActive(active);
            // The command panel is built lazily and only once. Later activations just show the
            // button again.
            if (active && mCommandPanel == null)
                SetupPanel();
		}

        public bool IsActive { get { return mActive; } }

        public void OnVersionClick()
        {
            ++mClickCount;
            // This fires on exactly the fifth click, so the submit handler is registered once.
            // Further clicks leave the counter climbing without re-adding it.
            if (mClickCount == 5)
            {
                var enterCode = gameObject.FindChild("EnterCode");
                enterCode.SetActive(true);
                var input = enterCode.GetComponent<UIInput>();
                input.onSubmit.Add(new EventDelegate(() => OnEnterCode(enterCode)));
            }
        }

        private void OnEnterCode(GameObject enterCode)
        {
            enterCode.SetActive(false);
            string code = enterCode.GetComponent<UIInput>().value;
            if (code.IsValid())
            {
                C_Dev req = new C_Dev { Command = "AuthDev", IntArg = int.Parse(code) };
                Gun.ServerComm.Send<S_Dev>("Dev", req,
                    (retpkt, ud) => SetActive(retpkt.Result == 123));
            }
        }

		public void ShowPanel()
		{
			// Does nothing until SetupPanel has run. After that, each call flips visibility and
			// resizes the collider to fit.
			if (mCommandPanel != null)
			{
				var vis = !mCommandPanel.activeSelf;
				mCommandPanel.SetActive(vis);
				mCommandPanel.FindChild<UIWidget>("Panel").ResizeCollider();
			}
		}

		/// <summary>
		/// Wraps one tagged member. Exactly one of Method or Property is non-null, and a property
		/// must be a bool, so the button code can rely on one of those two shapes.
		/// </summary>
		class Command
		{
            public string Name;
            public System.Reflection.MethodInfo Method;
            public System.Reflection.PropertyInfo Property;
            public Command(DevCommandAttribute attr, MemberInfo member)
            {
                Name = attr.Name;
                this.Method = member as System.Reflection.MethodInfo;
                this.Property = member as System.Reflection.PropertyInfo;

                if (Method == null && Property == null)
                    throw new Exception("DevCommand");

                if (Property != null &&
                    Property.PropertyType != typeof(bool))
                    throw new Exception("DevCommand Property should be boolean");
            }
		}

		const int PanelColumn = 3;
		const int ButtonWidth = 300;
		List<Command> mCommands;
		GameObject mCommandPanel;
        int mClickCount;
		bool mActive;
		
		static List<Command> ListDevCommands()
		{
			var ret = new List<Command>();
            // Searches public and non-public static members alike, which is why the private
            // command methods are found. Only the first DevCommandAttribute on a member is used.
            foreach (var member in typeof(GunDevCommand).GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				var attrList = member.GetCustomAttributes(typeof (DevCommandAttribute), false);
				if (attrList != null && attrList.Length > 0)
				{
					DevCommandAttribute attr = (DevCommandAttribute)attrList[0];
					ret.Add(new Command(attr, member));
				}
			}
			return ret;
		}

		private void SetupPanel()
		{
			mCommandPanel = gameObject.FindChild("Commands");

            // Clicking the panel background closes it.
            GunClickable.SetAction(mCommandPanel, null, () => mCommandPanel.SetActive(false));
            var list = ListDevCommands();
            mCommands = list;
            // Restores the saved toggles before the buttons are created, so each check mark starts
            // from the restored value.
            LoadProperties();

			var panel = mCommandPanel.FindChild<UIWidget>("Panel");
			var panelTm = panel.transform;
			// The panel's first child is the button template. It stays hidden, and every button is
			// a clone of it.
			var template = panelTm.GetChild(0).gameObject;
			template.SetActive(false);

			int n = 0;
			foreach (var cmd in list.Where(m => m.Method != null))
				CreateButton(panelTm, template, cmd, n++);
			// Rounds the method button count up to a full row, then adds one empty row, so toggles
			// start on a fresh row. Example: with 5 methods, n = ((5+2)/3+1)*3 = 9, so toggles
			// start at row 3 and row 2 is left empty.
			n = ((n + PanelColumn - 1) / PanelColumn + 1) * PanelColumn;

            foreach (var cmd in list.Where(m => m.Property != null))
                CreateButton(panelTm, template, cmd, n++);
		}

		private void CreateButton(Transform parent, GameObject prefab, Command data, int index)
		{
			// Places buttons in a 3-column grid, with columns 300 apart and rows 70 apart.
			// Example: index 4 is column 1, row 1, which gives x = 450 and y = -110.
			float x = (index % PanelColumn) * ButtonWidth + 150;
			float y = -40 - (index / PanelColumn) * 70;
			var uiCmdGO = Instantiate(prefab, new Vector3(x, y), Quaternion.identity);
			uiCmdGO.SetActive(true);
			uiCmdGO.transform.SetParent(parent, false);
			GunUIBase.SetLabel(uiCmdGO, "Label", data.Name);
			var checkObj = uiCmdGO.FindChild("Check");
            checkObj.SetActive(false);

            var frameObj = uiCmdGO.FindChild("Frame");
            frameObj.SetActive(data.Property != null);

			// Method buttons run the static method with no arguments and then close the panel.
			// Property buttons keep the panel open and flip the value.
			if (data.Method != null)
			{
				uiCmdGO.GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
				{
					data.Method.Invoke(null, null);
					mCommandPanel.SetActive(false);
				}));
			}
            else if (data.Property != null)
            {
                // The true argument also returns non-public accessors. The auto-properties in
                // GunDevCommand have public ones anyway.
                var getter = data.Property.GetGetMethod(true);
                var setter = data.Property.GetSetMethod(true);
                checkObj.SetActive((bool)getter.Invoke(null, null));
                uiCmdGO.GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                {
                    // Reads the current value again on each click instead of caching it, so
                    // changes made elsewhere are respected before the flip.
                    bool b = (bool)getter.Invoke(null, null);
                    b = !b;
                    setter.Invoke(null, new object[] { b });
                    checkObj.SetActive(b);
                    Gun.Assets.UISound1.Play();
                    SaveProperties();
                }));
            }
		}

		void SaveProperties()
		{
            var strs = new List<string>();
            foreach (var cmd in mCommands.Where(x => x.Property != null))
            {
                var getter = cmd.Property.GetGetMethod(true);
                bool b = (bool)getter.Invoke(null, null);
                if (b)
                    strs.Add(cmd.Property.Name);
            }
            // When no toggle is true, the key is deleted instead of saving an empty list.
            if (strs.Count > 0)
            {
                string str = string.Join(",", strs.ToArray());
                string final = Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
                PlayerPrefs.SetString("$savedChecks$", final);
            }
            else
                PlayerPrefs.DeleteKey("$savedChecks$");
		}

        void LoadProperties()
        {
            string str = Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("$savedChecks$")));
			if (str.IsEmpty())
				return;

			var list = str.Split(',').ToList();
            foreach (var cmd in mCommands.Where(x => x.Property != null))
            {
                // Only names found in the list are set to true. Unlisted toggles keep their
                // current value and are not forced to false.
                if (list.IndexOf(cmd.Property.Name) != -1)
                {
                    var setter = cmd.Property.GetSetMethod(true);
                    setter.Invoke(null, new object[] { true });
                }
            }
        }
	}
}

   
namespace GunStrider
{
    /// <summary>
    /// Marks a GunDevCommand member for the dev panel. Name is the button label.
    /// </summary>
    class DevCommandAttribute : Attribute
    {
        public DevCommandAttribute(string name)
        {
            this.Name = name;
        }

        public string Name;
    }

    /// <summary>
    /// Lists the dev commands the panel discovers by reflection. The bool properties are flags the
    /// game reads directly. For example, GunStageTime checks ShortStage to cut a stage's end time
    /// to 5 seconds.
    /// </summary>
    static class GunDevCommand
    {
		const string DataUrl = "https://drive.google.com/uc?id=YOUR_DATASHEET_FILE_ID";
		/// <summary>
		/// Hash of the last datasheet loaded through ReloadData. It lets an unchanged download be
		/// skipped.
		/// </summary>
		static int mClientDataHash;

        public static void SendDev(string command, string strArg = null, int intArg = 0, float floatArg = 0)
        {		    
		    // Returns silently when no server connection exists yet.
		    if (Gun.ServerComm == null)
		        return;

            C_Dev dev = new C_Dev
            {
                Command = command,
                StrArg = strArg,
                IntArg = intArg,
                FloatArg = floatArg,
            };
            Gun.ServerComm.Send<S_Dev>("Dev", dev,
                (retpkt, ud) => { if (retpkt.Account != null) Gun.Account.UpdateWithEvent(retpkt.Account); });
        }

        [DevCommand("데이터 리로딩")]
        private static void ReloadData()
        {
            Gun.Context.StartCoroutine(ReloadDataCoroutine(DataUrl));		
        }

        private static IEnumerator ReloadDataCoroutine(string dataUrl)
        {
            WWW www = new WWW(dataUrl);
            yield return www;
            if (www.error.IsValid())
            {
                GunDebug.StatusWarn("Data reloading ERROR : {0}", www.error);
                yield break;
            }

            // An identical download is reported as unchanged, and the current GameData is kept.
            int newHash = LUtil.Hash(www.bytes);
            if (newHash == mClientDataHash)
            {
                GunDebug.StatusWarn("Data not changed");
                yield break;
            }
            mClientDataHash = newHash;

            // Replaces Gun.GameData with a fresh object built from the downloaded bytes. Anything
            // holding the old instance keeps the old data.
            Gun.GameData = new GunGameData();
            Gun.GameData.LoadFromExcel(www.bytes);
            GunDebug.StatusInfo("Data reloaded.");
        }

        [DevCommand("계정 리셋")]
        private static void AccountReset()
        {
           SendDev("ResetAccount");
        }

        [DevCommand("대박 골드")]
        private static void AddGold()
        {
            SendDev("AddGold");
        }

        [DevCommand("스테이지 올클")]
        private static void StageAllClear()
        {
            SendDev("StageAllClear");
        }

        [DevCommand("로그 보기")]
        public static void ShowLog()
        {
            GunDebug.ToggleLogVisible();
        }

        [DevCommand("개발자 모드 해제")]
        public static void RevokeDevMode()
        {
            SendDev("RevokeDev");
            // Hides the dev button right away instead of waiting for the server reply.
            GunDevPanel.Inst.SetActive(false);
        }

        [DevCommand("배경 획득")]
        public static void GetAllBg()
        {
            SendDev("GetAllBg");
        }

        [DevCommand("캐릭터 획득")]
        public static void GetAllCharacter()
        {
            SendDev("GetAllChar");
        }

        [DevCommand("개발서버접속")]
        public static void ReconnectToDevServer()
        {
            Gun.ServerComm.SetToDevServer();
            GunServerLogin.StartLogin(
                pkt => GunDebug.StatusInfo("Connected"),
                errorCode => GunDebug.StatusWarn("Connect Error"));
        }

        [DevCommand("결제 리셋")]
        public static void ResetPurchases()
        {
            SendDev("ResetPurchases");
        }

        [DevCommand("스토어 소모")]
        public static void ConsumePurchases()
        {
            try
            {
                if (Gun.Platform.InAppPurchase != null &&
                    GunShopUI.LastPurchasingProductId.IsValid())
                {
                    Gun.Platform.InAppPurchase.Consume(GunShopUI.LastPurchasingProductId,
                        ret =>
                        {
                            if (ret)
                                GunDebug.StatusInfo("Item {0} Consumed", GunShopUI.LastPurchasingProductId);
                            else
                                GunDebug.StatusInfo("Item {0} Consume Error", GunShopUI.LastPurchasingProductId);
                        });
                }
            }
            catch (Exception)
            {
            }
        }

		[DevCommand("광고쿨 리셋")]
		public static void ResetAdsCool()
		{
            SendDev("ResetCooltime");
		}

        [DevCommand("튜토리얼 다시")]
        public static void ResetTutorial()
        {
            // Keeps the low 32 bits of BitFlags and clears the upper 32.
            Gun.LocalData.BitFlags &= 0xFFFFFFFFUL;
            Gun.LocalData.Save();
            LocalBitFlagsExt.SyncToServer();
            GunAccountEvents.FireLocalUpdate();
        }

        [DevCommand("튜토리얼 완료")]
        public static void ClearTutorial()
        {
            // Sets bits 32 through 59 and leaves all other bits unchanged.
            Gun.LocalData.BitFlags |= 0x0FFFFFFF00000000UL;
            // The new flags are saved locally, synced to the server, and then announced through a
            // local-update event.
            Gun.LocalData.Save();
            LocalBitFlagsExt.SyncToServer();
            GunAccountEvents.FireLocalUpdate();
        }

		[DevCommand("이름변경 쿨리셋")]
		public static void ResetRenameCool()
		{
            SendDev("ResetRenameCool");
		}

		[DevCommand("LobbyJob")]
		public static void DoLobbyJob()
		{
			// Zeroes LastLobbyJobDate before GunLobbyJob.Do runs.
			Gun.LocalData.LastLobbyJobDate = 0;
			GunLobbyJob.Do();
		}

		[DevCommand("푸시IdEmpty")]
		public static void ClearPushId()
		{
            // Clears the stored push id before registering again.
            Gun.Account.PushId = null;
            GunLobbyJob.RegisterPushId();
		}

        [DevCommand("테스트")]
        public static void Test()
        {}

        [DevCommand("무적")]
        public static bool Invincible
        {
            get; set;
        }

        [DevCommand("스테이지 5초만")]
        public static bool ShortStage
        {
            get; set;
        }

        [DevCommand("무한스킬+무한블릿")]
        public static bool Ammo
        {
            get; set;
        }

        [DevCommand("적 스폰금지")]
        public static bool NoSpawn
        {
            get; set;
        }

        [DevCommand("연속사격의 왕")]
        public static bool ChainKillKing
        {
            get; set;
        }

        [DevCommand("배경 전환 자주")]
        public static bool ChangeMapTest
        {
            get; set;
        }
    }
}
