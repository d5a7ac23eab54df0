using System;
using System.IO;
using ProtoBuf.Meta;

namespace IxriVo.Packet
{
    public static class PacketExtension
    {
        // Type name of a packet, for logs.
        public static string PType(this object packet)
        {
            return packet.GetType().PType();
        }

        public static string PType(this Type type)
        {
            return type.Name;
        }

        // Protocol buffers binary of the packet.
        public static byte[] ToBinary(this object packet)
        {
            using (var stream = new MemoryStream())
            {
                RuntimeTypeModel.Default.Serialize(stream, packet);
                return stream.ToArray();
            }
        }

        // Reads a binary into an existing packet (fields absent from the binary keep their values).
        public static void CopyFromBinary(this object packet, byte[] bin)
        {
            using (var stream = new MemoryStream(bin))
            {
                RuntimeTypeModel.Default.Deserialize(stream, packet, packet.GetType());
            }
        }

        public static string ToDebugString(this object packet)
        {
            return PacketUtility.ToProtoBufString(packet.ToBinary(), packet.GetType());
        }

        // LCipher with the key first; like LCipher, the data is ciphered in place and returned.
        public static byte[] Encrypt(this byte[] key, byte[] data)
        {
            return LCipher.Encrypt(data, key);
        }

        public static byte[] Decrypt(this byte[] key, byte[] data)
        {
            return LCipher.Decrypt(data, key);
        }

        public static string FromBytesToBase64(this byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }
    }
}
