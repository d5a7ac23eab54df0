/*
 * Turns objects into scrambled bytes and back. EncodeObject serializes to JSON, encodes as UTF-8,
 * optionally compresses and then calls Encrypt. DecodeObject undoes these steps in reverse order
 * and needs the same key and compress flag. Encrypt and Decrypt change the array in place and
 * return that same array.
 */
namespace IxriVo
{
    using System;
    using System.Text;

    public static class LCipher
    {
        /// <summary>
        /// Each full group of three bytes is rotated right by one and XORed with one key byte. The
        /// remaining one or two bytes are each XORed with the next key byte, and the key index
        /// carries over between the two loops. With bytes [1,2,3,4] and key [5,6], the group
        /// becomes [3^5,1^5,2^5] = [6,4,7] and the last byte becomes 4^6 = 2. A non-empty key is
        /// needed whenever bytes is non-empty.
        /// </summary>
        public static byte[] Encrypt(byte[] bytes, byte[] key)
        {
            int length = bytes.Length;
            int index = 0;
            int keyIndex = 0;
            while (index <= (length - 3))
            {
                byte keyByte = key[keyIndex++];
                if (keyIndex == key.Length)
                {
                    keyIndex = 0;
                }
                byte b0 = bytes[index];
                byte b1 = bytes[index + 1];
                byte b2 = bytes[index + 2];
                bytes[index] = (byte)(b2 ^ keyByte);
                bytes[index + 1] = (byte)(b0 ^ keyByte);
                bytes[index + 2] = (byte)(b1 ^ keyByte);
                index += 3;
            }
            while (index < length)
            {
                bytes[index] = (byte)(bytes[index] ^ key[keyIndex++]);
                if (keyIndex == key.Length)
                {
                    keyIndex = 0;
                }
                index++;
            }
            return bytes;
        }

        /// <summary>
        /// Rotates each group back to the left around the same XOR, so it reverses Encrypt only
        /// when given the same key.
        /// </summary>
        public static byte[] Decrypt(byte[] bytes, byte[] key)
        {
            int length = bytes.Length;
            int index = 0;
            int keyIndex = 0;
            while (index <= (length - 3))
            {
                byte keyByte = key[keyIndex++];
                if (keyIndex == key.Length)
                {
                    keyIndex = 0;
                }
                byte b0 = bytes[index];
                byte b1 = bytes[index + 1];
                byte b2 = bytes[index + 2];
                bytes[index] = (byte)(b1 ^ keyByte);
                bytes[index + 1] = (byte)(b2 ^ keyByte);
                bytes[index + 2] = (byte)(b0 ^ keyByte);
                index += 3;
            }
            while (index < length)
            {
                bytes[index] = (byte)(bytes[index] ^ key[keyIndex++]);
                if (keyIndex == key.Length)
                {
                    keyIndex = 0;
                }
                index++;
            }
            return bytes;
        }

        /// <summary>
        /// Uses the 16 bytes of a new GUID as the key.
        /// </summary>
        public static byte[] GenerateNewKey()
        {
            return Guid.NewGuid().ToByteArray();
        }

        public static byte[] EncodeObject(object obj, byte[] key, bool compress)
        {
            string text = LJson.ToJson(obj, false);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            byte[] packed = !compress ? bytes : LCompressor.Compress(bytes);
            return Encrypt(packed, key);
        }

        public static object DecodeObject(byte[] crypted, Type type, byte[] key, bool compressed)
        {
            // Decrypt works in place, so it is given a copy and the caller's array stays intact.
            byte[] bytes = Decrypt((byte[])crypted.Clone(), key);
            byte[] unpacked = !compressed ? bytes : LCompressor.Decompress(bytes);
            string text = Encoding.UTF8.GetString(unpacked);
            return LJson.FromJson(text, type);
        }

        public static T DecodeObject<T>(byte[] crypted, byte[] key, bool compressed)
        {
            return (T)DecodeObject(crypted, typeof(T), key, compressed);
        }
    }
}
