/*
 * Runs at most one rewarded ad at a time across the registered providers. Init must be called
 * first; it creates the Unity Ads and AdColony providers and initializes each. StartAds answers
 * callback(false) when uninitialized, busy or without an available provider. Otherwise it picks a
 * random available provider, keeps the request in the static mInstance and starts a coroutine. The
 * coroutine waits for readiness and plays the ad, and OnShowResult reports the outcome and frees
 * the slot.
 */
using IxriVo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;

namespace GunStrider
{
	public class GunAdvertisement
	{
		private static bool mInit = false;
		private static Dictionary<AdsProvider, IAdsProvider> mProviders;
		private static GunAdvertisement mInstance;

		public static void Init()
		{
			mInit = true;

			mProviders = new Dictionary<AdsProvider, IAdsProvider>();
			mProviders[AdsProvider.UnityAds] = new UnityAdsProvider();
			mProviders[AdsProvider.AdColony] = new AdColonyAdsProvider();

			GunDebug.Log("Ads Providers listing...");

			foreach(var provider in mProviders.Values)
			{
				provider.Init();
			}
		}

		public static void StartAds(AdvertiseZone zone, Action<bool> callback)
		{
			if(mInit == false)
			{
				GunDebug.Log("Ads not initialized");
				callback(false);
				return;
			}

			// mInstance is cleared only in OnShowResult, so a request stays pending until the
			// chosen provider reports back.
			if(mInstance != null)
			{
				GunDebug.Log("Another Ads already playing");
				callback(false);
				return;
			}

			AdsProvider provider = SelectAdsProvider(zone);
			if(provider == AdsProvider.None)
			{
				GunDebug.Log("No available ads provider");
				callback(false);
				return;
			}

			// we got available ads!

			GunAdvertisement ins = new GunAdvertisement();
			ins.mZone = zone;
			ins.mCallback = callback;
			ins.mCurrentProvider = provider;
			mInstance = ins;
		
			Gun.Context.StartCoroutine(mInstance.ShowAdsRoutine());
		}

		private static AdsProvider SelectAdsProvider(AdvertiseZone zone)
		{
			// filter by availability
			var filtered = mProviders.Where(x => x.Value.IsAvailable(zone)).ToList();
			if(filtered.Count == 0)
				return AdsProvider.None;

			string names = string.Join(",", filtered.Select(m => m.Key.ToString()).ToArray());
			GunDebug.Log("Available Ads : " + names);

			// select random
			var res = LRandom.SelectAny(filtered);
			GunDebug.Log("Selected Ads : '{0}'", res.Key);
			return res.Key;
		}

		private IEnumerator ShowAdsRoutine()
		{
			var provider = mProviders[mCurrentProvider];

			// wait for ready
			DateTime initStart = DateTime.Now;
			// Polls every 0.2 s and gives up once more than 5 s have passed since the first check,
			// about 25 polls.
			while(provider.IsReady(mZone) == false)
			{
				if((DateTime.Now - initStart).TotalSeconds > 5)
				{
					GunDebug.Log("AdsProvider ready timeout.");
					OnShowResult(false);
					yield break;
				}

				yield return new WaitForSeconds(0.2f);
			}
		
			mStartTime = DateTime.Now;
			provider.Play(mZone, OnShowResult);
		}

		private void OnShowResult(bool succeeded)
		{
			// On the timeout path mStartTime was never set, so spent is huge and succeeded is
			// already false. A reported success after only 3.2 s is turned into a failure.
			double spent = (DateTime.Now - mStartTime).TotalSeconds;
			if(spent < 5)
			{
				GunDebug.Log("Ads finished too early : {0} sec", spent);
				succeeded = false;
			}

			mCallback(succeeded);
			mInstance = null;
		}

		private Action<bool> mCallback;
		private DateTime mStartTime;
		private AdvertiseZone mZone;
		private AdsProvider mCurrentProvider;
	}
}
