/*
 * Wraps a plugin audio object created through LAndroidIxriVo; playing by file name registers each
 * name once and reuses its id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxriVo.Unity
{
	public class LAudioBypass
	{
		private static AndroidJavaObject mAudioBypass;

		/// <summary>
		/// Requires LAndroidIxriVo.Init first, and must run before Register, Play or Release.
		/// </summary>
		public static void Init(int maxConcurrentStreams = 4)
		{
			mAudioBypass = LAndroidIxriVo.CallStatic<AndroidJavaObject>("createAudioBypass",maxConcurrentStreams);
		}

		public static void Release()
		{
			mAudioBypass.Call("release");
		}

		public static int Register(string wavFile)
		{ 
			return mAudioBypass.Call<int>("register",wavFile);
		}

		public static void Play(int soundId, float volume = 1.0f, int loop = 0, float rate = 1.0f)
		{
			// The int result of the Java play call is discarded.
			mAudioBypass.Call<int>("play",soundId, volume, loop, rate);
		}

		/// <summary>
		/// Keys compare case-insensitively, so "Hit.wav" and "hit.wav" share one registered id.
		/// </summary>
		static Dictionary<string,int> mSoundIds = new Dictionary<string,int>(StringComparer.OrdinalIgnoreCase);

		public static void Play(string wavFile, float volume = 1.0f, int loop = 0, float rate = 1.0f)
		{
			int soundId;
			if (!mSoundIds.TryGetValue(wavFile,out soundId))
			{
				soundId = Register(wavFile);
				mSoundIds[wavFile] = soundId;
			}
			Play(soundId,volume,loop,rate);
		}
	}
}
