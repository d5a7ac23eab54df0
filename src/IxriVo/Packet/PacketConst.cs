namespace IxriVo.Packet
{
    public static class PacketConst
    {
        // Cipher key of every request until the login answer gives the session's own key.
        static readonly byte[] mInitialCipherKey =
        {
            0x3A, 0x91, 0x5C, 0x07, 0xE2, 0x48, 0xB6, 0x1F, 0x6D, 0xA3, 0x20, 0xC9, 0x74, 0x0E, 0x8B, 0x55,
        };

        public static byte[] InitialCipherKey { get { return mInitialCipherKey; } }
    }

    // The device a login comes from, for the server's log.
    [ProtoBuf.ProtoContract]
    public class DeviceLogInfo
    {
        [ProtoBuf.ProtoMember(1)] public string OSName;
        [ProtoBuf.ProtoMember(2)] public string DeviceModel;
        // MB
        [ProtoBuf.ProtoMember(3)] public int Memory;
    }
}
