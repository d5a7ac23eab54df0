/*
 * Implements IAdsProvider with Unity Ads, using each AdvertiseZone's enum name as the placement
 * id. A zone counts as available when its placement is Ready or Waiting, but playable only once
 * IsReady is true.
 */
using System;
using UnityEngine.Advertisements;

namespace GunStrider
{
	class UnityAdsProvider : IAdsProvider
	{
		const string GameId = "YOUR_UNITY_ADS_GAME_ID";
		Action<bool> mShownCallback;
	
		public void Init()
		{
			Advertisement.Initialize(GameId, false);
			GunDebug.Log("- UnityAds : {0}", Advertisement.version);
		}

		public bool IsAvailable(AdvertiseZone zone)
		{
			var state = Advertisement.GetPlacementState(zone.ToString());
			return (state == PlacementState.Ready || state == PlacementState.Waiting);
		}

		public bool IsReady(AdvertiseZone zone)
		{
			return Advertisement.IsReady(zone.ToString());
		}
	
		public void Play(AdvertiseZone zone, Action<bool> shownCallback)
		{
			mShownCallback = shownCallback;
		
			ShowOptions options = new ShowOptions();
			options.resultCallback = OnShowResult;
		
			Advertisement.Show(zone.ToString(), options);
		}
	
		void OnShowResult(ShowResult result)
		{
			// Only ShowResult.Finished counts as success; Skipped and Failed both report false.
			if(mShownCallback != null)
				mShownCallback(result == ShowResult.Finished);
		}
	}
}
