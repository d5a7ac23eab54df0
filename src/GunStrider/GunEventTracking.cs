using UnityEngine;
using IxriVo;

namespace GunStrider
{
	public class GunEventTracking
	{
#if UNITY_ANDROID
		const int AppId = 0;
		const string AppKey = "YOUR_PARTYTRACK_APP_KEY";
#elif UNITY_IOS
		const int AppId = 0;
		const string AppKey = "YOUR_PARTYTRACK_APP_KEY";
#else
		const int AppId = 0;
		const string AppKey = "";
#endif

		const int Event_Tutorial = 62366;

		public static bool NotEnabled { get { return false; } }

		public static void TrackLaunch()
		{
			if (NotEnabled)
				return;

			Partytrack.start(AppId, AppKey);
			GunDebug.Log("Partytrack.start");
		}
		public static void TrackTutorialCompleted()
		{
			if (NotEnabled)
				return;

			Partytrack.sendEvent(Event_Tutorial);
			GunDebug.Log("Partytrack.sendEvent");
		}
		public static void TrackPurchasement(string productId, string priceCode, float priceAmount)
		{
			if (NotEnabled)
				return;

			Partytrack.sendPayment(productId, 1, priceCode, priceAmount);
			GunDebug.Log("Partytrack.sendPayment({0},{1},{2})", productId, priceCode, priceAmount);
		}
    }

}
