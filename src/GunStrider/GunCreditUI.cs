/*
 * Credits screen: Init binds the back button and, if the account lacks the SeeCredit achievement
 * flag, sends it to the server and applies the returned account. Start sets up the credit label's
 * scroll tween, and opening and closing each call LobbyBgm.Fade with their own arguments.
 */
using IxriVo;
using UnityEngine;

namespace GunStrider
{
	public class GunCreditUI : GunUIBase
	{
		public override void Init()
		{
			ButtonAction(gameObject, "Navigation/Back", OnBackButton);

			if(Gun.Account.AchieveMeasure.HaveFlag(AchievementCondition.SeeCredit) == false)
			{
				var pkt = new C_AchieveFlag()
				{
					Flag = AchievementCondition.SeeCredit,
				};

				Gun.ServerComm.Send<S_Achieve>("AchieveFlag", pkt, OnAchieveSuccess);
			}
		}

		void Start()
		{
			var tween = gameObject.FindChild<TweenPosition>("Special_Thanks_To/ScrollView/Content/Credit_Label");
			tween.from = new Vector3(0, -360 * CameraFovUtil.LengthScale, 0);
			tween.to = new Vector3(0, 320, 0);

			Gun.MainUI.LobbyBgm.Fade(1f, 0.2f);
		}

		private void OnAchieveSuccess(S_Achieve pkt, object userData)
		{
			Gun.Account.UpdateWithEvent(pkt.Account);
		}

		public override void Close(bool immediate = false)
		{
			base.Close(immediate);

			Gun.MainUI.LobbyBgm.Fade(1f, 1f);
		}
	}
}
