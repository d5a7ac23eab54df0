namespace IxriVo
{
    using System;
    using System.Text;

    public static class LCipher
    {
        public static byte[] Encrypt(byte[] bytes, byte[] key)
        {
            int num1 = bytes.Length;
            int index = 0;
            int num3 = 0;
            while (index <= (num1 - 3))
            {
                byte num4 = key[num3++];
                if (num3 == key.Length)
                {
                    num3 = 0;
                }
                byte num5 = bytes[index];
                byte num6 = bytes[index + 1];
                byte num7 = bytes[index + 2];
                bytes[index] = (byte)(num7 ^ num4);
                bytes[index + 1] = (byte)(num5 ^ num4);
                bytes[index + 2] = (byte)(num6 ^ num4);
                index += 3;
            }
            while (index < num1)
            {
                bytes[index] = (byte)(bytes[index] ^ key[num3++]);
                if (num3 == key.Length)
                {
                    num3 = 0;
                }
                index++;
            }
            return bytes;
        }

        public static byte[] Decrypt(byte[] bytes, byte[] key)
        {
            int num1 = bytes.Length;
            int index = 0;
            int num3 = 0;
            while (index <= (num1 - 3))
            {
                byte num4 = key[num3++];
                if (num3 == key.Length)
                {
                    num3 = 0;
                }
                byte num5 = bytes[index];
                byte num6 = bytes[index + 1];
                byte num7 = bytes[index + 2];
                bytes[index] = (byte)(num6 ^ num4);
                bytes[index + 1] = (byte)(num7 ^ num4);
                bytes[index + 2] = (byte)(num5 ^ num4);
                index += 3;
            }
            while (index < num1)
            {
                bytes[index] = (byte)(bytes[index] ^ key[num3++]);
                if (num3 == key.Length)
                {
                    num3 = 0;
                }
                index++;
            }
            return bytes;
        }

        public static byte[] GenerateNewKey()
        {
            return Guid.NewGuid().ToByteArray();
        }

        public static byte[] EncodeObject(object obj, byte[] key, bool compress)
        {
            string text = LJson.ToJson(obj, false);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            byte[] crypted = !compress ? bytes : LCompressor.Compress(bytes);
            return Encrypt(crypted, key);
        }

        public static object DecodeObject(byte[] crypted, Type type, byte[] key, bool compressed)
        {
            byte[] bytes = Decrypt((byte[])crypted.Clone(), key);
            byte[] buffer2 = !compressed ? bytes : LCompressor.Decompress(bytes);
            string text = Encoding.UTF8.GetString(buffer2);
            return LJson.FromJson(text, type);
        }

        public static T DecodeObject<T>(byte[] crypted, byte[] key, bool compressed)
        {
            return (T)DecodeObject(crypted, typeof(T), key, compressed);
        }
    }
}
