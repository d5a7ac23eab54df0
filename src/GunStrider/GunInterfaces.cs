using System;
using UnityEngine;

namespace GunStrider
{
    public interface IAdsProvider
    {
        void Init();
        bool IsAvailable(AdvertiseZone zone);
        bool IsReady(AdvertiseZone zone);
        // shownCallback gets true when the ad was watched to the end.
        void Play(AdvertiseZone zone, Action<bool> shownCallback);
    }

    /// <summary>
    /// Receives a drag on a GunClickable: delta is the move since the last call, in screen pixels.
    /// </summary>
    public interface IDragHandler
    {
        void OnStart();
        void OnDrag(Vector2 delta);
        void OnEnd();
    }
}
