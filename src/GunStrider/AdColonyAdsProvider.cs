/*
 * Wraps the AdColony SDK behind IAdsProvider, mapping each AdvertiseZone to a zone id from
 * mZoneIds. Init must run first: it hooks the SDK events and passes every zone id to Configure.
 * Availability and readiness are queried per zone. Play stores the caller's callback, and the
 * reward event later fires it with its success flag.
 */
using IxriVo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GunStrider
{
	class AdColonyAdsProvider : IAdsProvider
	{
		const string AppId = "YOUR_ADCOLONY_APP_ID";
		static Dictionary<AdvertiseZone, string> mZoneIds = new Dictionary<AdvertiseZone, string>()
		{
			{ AdvertiseZone.shop_ads,      "YOUR_ADCOLONY_ZONE_ID_SHOP" },
			{ AdvertiseZone.stage_prepare, "YOUR_ADCOLONY_ZONE_ID_STAGE_PREPARE" },
			{ AdvertiseZone.stage_result,  "YOUR_ADCOLONY_ZONE_ID_STAGE_RESULT" },
		};

		Action<bool> mShownCallback;

		public void Init()
		{
			AdColony.OnVideoFinished += OnVideoFinished;
			AdColony.OnV4VCResult += OnVideoReward;

			// start Ad Colony
			AdColony.Configure(GunVersion.Name, AppId, mZoneIds.Values.ToArray());

			GunDebug.Log("- AdColony : {0}", AdColony.version);
		}

		public bool IsAvailable(AdvertiseZone zone)
		{
			// A zone with no entry in mZoneIds makes the indexer throw KeyNotFoundException; the
			// same holds in IsReady and Play.
			string zoneId = mZoneIds[zone];
			return AdColony.IsV4VCAvailable(zoneId);
		}
	
		public bool IsReady(AdvertiseZone zone)
		{
			string zoneId = mZoneIds[zone];
			string status = AdColony.StatusForZone(zoneId);
			return status == "active";
		}
	
		public void Play(AdvertiseZone zone, Action<bool> shownCallback)
		{
			string zoneId = mZoneIds[zone];
			mShownCallback = shownCallback;
			AdColony.ShowV4VC(false, zoneId);
		}
	
		void OnVideoFinished(bool ad_was_shown)
		{
		}
	
		void OnVideoReward(bool success, string name, int amount)
		{
			if(mShownCallback != null)
				mShownCallback(success);
		}
	}
}
