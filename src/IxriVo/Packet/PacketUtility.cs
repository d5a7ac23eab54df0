using System;
using System.Collections.Generic;
using System.Text;
using ProtoBuf.Meta;

namespace IxriVo.Packet
{
    public static class PacketUtility
    {
        // Text of a protocol buffers binary, its fields named by the members of the named packet type
        // (e.g. "{ SessionId: "ab", Account: { Id: "7" } }"); fields of an unknown type show their numbers.
        public static string ToProtoBufString(byte[] bin, string type)
        {
            Type packetType = Array.Find(typeof(PacketUtility).Assembly.GetTypes(), t => t.Name == type || t.FullName == type);
            return ToProtoBufString(bin, packetType);
        }

        public static string ToProtoBufString(byte[] bin, Type type)
        {
            var sb = new StringBuilder();
            AppendMessage(sb, bin, 0, bin.Length, type);
            return sb.ToString();
        }

        static void AppendMessage(StringBuilder sb, byte[] bin, int pos, int end, Type type)
        {
            sb.Append('{');
            bool first = true;
            while (pos < end)
            {
                ulong tag = ReadVarint(bin, ref pos);
                int number = (int)(tag >> 3);
                Type fieldType;
                sb.Append(first ? " " : ", ").Append(FieldName(type, number, out fieldType)).Append(": ");
                first = false;
                switch ((int)(tag & 7))
                {
                    case 0:
                        AppendValue(sb, ReadVarint(bin, ref pos), fieldType);
                        break;
                    case 1:
                        AppendValue(sb, BitConverter.ToUInt64(bin, pos), fieldType, true);
                        pos += 8;
                        break;
                    case 5:
                        AppendValue(sb, BitConverter.ToUInt32(bin, pos), fieldType, true);
                        pos += 4;
                        break;
                    case 2:
                        int len = (int)ReadVarint(bin, ref pos);
                        AppendLengthDelimited(sb, bin, pos, pos + len, fieldType);
                        pos += len;
                        break;
                    default:
                        // groups are not written by the packets
                        sb.Append("? }");
                        return;
                }
            }
            sb.Append(first ? "}" : " }");
        }

        // Name and value type of field 'number' of a message type; a dictionary entry is a Key/Value pair.
        static string FieldName(Type type, int number, out Type fieldType)
        {
            fieldType = null;
            if (type == null)
                return number.ToString();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
            {
                fieldType = type.GetGenericArguments()[number == 1 ? 0 : 1];
                return number == 1 ? "Key" : "Value";
            }
            foreach (ValueMember member in RuntimeTypeModel.Default[type].GetFields())
            {
                if (member.FieldNumber != number)
                    continue;
                fieldType = member.ItemType ?? member.MemberType;
                fieldType = Nullable.GetUnderlyingType(fieldType) ?? fieldType;
                return member.Name;
            }
            return number.ToString();
        }

        static void AppendValue(StringBuilder sb, ulong value, Type type, bool fixedSize = false)
        {
            if (type == typeof(float))
                sb.Append(BitConverter.Int32BitsToSingle((int)value));
            else if (type == typeof(double))
                sb.Append(BitConverter.Int64BitsToDouble((long)value));
            else if (type == typeof(bool))
                sb.Append(value != 0 ? "true" : "false");
            else if (type != null && type.IsEnum)
                sb.Append(Enum.ToObject(type, (long)value));
            else if (type == typeof(ulong) || type == typeof(uint))
                sb.Append(value);
            else if (fixedSize && (type == typeof(int) || type == null))
                sb.Append((int)value);
            else
                sb.Append((long)value);
        }

        static void AppendLengthDelimited(StringBuilder sb, byte[] bin, int pos, int end, Type type)
        {
            if (type == typeof(string))
            {
                sb.Append('"').Append(Encoding.UTF8.GetString(bin, pos, end - pos)).Append('"');
            }
            else if (type != null && (RuntimeTypeModel.Default.CanSerializeContractType(type) ||
                (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))))
            {
                AppendMessage(sb, bin, pos, end, type);
            }
            else if (type != null && (type.IsPrimitive || type.IsEnum))
            {
                // packed repeated numbers
                sb.Append('[');
                for (int start = pos; pos < end; )
                {
                    if (pos > start)
                        sb.Append(", ");
                    if (type == typeof(float) || type == typeof(double))
                    {
                        int size = type == typeof(float) ? 4 : 8;
                        AppendValue(sb, size == 4 ? BitConverter.ToUInt32(bin, pos) : BitConverter.ToUInt64(bin, pos), type, true);
                        pos += size;
                    }
                    else
                    {
                        AppendValue(sb, ReadVarint(bin, ref pos), type);
                    }
                }
                sb.Append(']');
            }
            else
            {
                // bytes, or a message of an unknown type
                sb.Append(Convert.ToBase64String(bin, pos, end - pos));
            }
        }

        static ulong ReadVarint(byte[] bin, ref int pos)
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = bin[pos++];
                value |= (ulong)(b & 0x7F) << shift;
                if (b < 0x80)
                    return value;
            }
        }
    }
}
