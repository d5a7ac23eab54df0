/*
 * Reads and writes single bits of the 64-bit flag word held in local data, where each enum value
 * picks the bit at its own position, and copies that word to the account and the server on
 * request.
 */
namespace GunStrider
{
    public static class LocalBitFlagsExt
    {
        public static void Set(this LocalBitFlags flag, bool value = true)
        {
            // Value 3 gives mask 0b1000; C# masks a ulong shift count to 6 bits, so values above
            // 63 wrap onto lower bits.
            var mask = 1ul << (int)flag;
            if (value)
            {
                Gun.LocalData.BitFlags |= mask;
            }
            else
            {
                Gun.LocalData.BitFlags &= ~mask;
            }
        }

        public static bool Get(this LocalBitFlags flag)
        {
            var mask = 1ul << (int)flag;
            return (Gun.LocalData.BitFlags & mask) != 0;
        }

        public static bool IsOn(this LocalBitFlags flag)
        {
            return flag.Get();
        }

        public static bool IsOff(this LocalBitFlags flag)
        {
            return !flag.Get();
        }

        /// <summary>
        /// Set only changes the local word, so this call is what carries changes to the account
        /// copy and the server.
        /// </summary>
        public static void SyncToServer()
        {
            Gun.Account.BitFlags = Gun.LocalData.BitFlags;
            var packet = new C_SyncFlags() { BitFlags = Gun.LocalData.BitFlags };
            Gun.ServerComm.Send<S_SyncFlags>("SyncFlags", packet);
        }
    }
}
