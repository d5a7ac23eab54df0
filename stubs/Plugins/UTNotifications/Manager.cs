// Stand-in for the UTNotifications push asset's Manager: registration reports a provider and this device's id.
using System;
using Plugins;

namespace UTNotifications
{
    public class Manager
    {
        static Manager mInstance;

        public static Manager Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new Manager();
                return mInstance;
            }
        }

        public event Action<string, string> OnSendRegistrationId;

        // The app's process ended: its listeners go.
        internal static void EndProcess()
        {
            mInstance = null;
        }

        public void Initialize(bool willHandleReceivedNotifications)
        {
            StandInRunner.Later(0, () =>
            {
                if (OnSendRegistrationId != null)
                    OnSendRegistrationId("GooglePlay", "device-" + StandInRunner.PlayerId);
            });
        }
    }
}
