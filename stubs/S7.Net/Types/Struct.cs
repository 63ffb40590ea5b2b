// Stand-in for the S7.Net library's struct conversion: public fields in declaration order, in
// the PLC's byte order (big-endian), Int16 as 2 bytes and Int32 as 4.
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Reflection;

namespace S7.Net.Types
{
    public static class Struct
    {
        private static FieldInfo[] Fields(Type structType)
        {
            return structType.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
        }

        private static int FieldSize(Type fieldType)
        {
            if (fieldType == typeof(Int16)) return 2;
            if (fieldType == typeof(Int32)) return 4;
            // Any field type other than Int16 or Int32 throws in this stub, unlike S7.Net, whose
            // Struct also converts types such as bool, byte, float and double.
            throw new NotSupportedException(fieldType.Name);
        }

        public static int GetStructSize(Type structType)
        {
            return Fields(structType).Sum(f => FieldSize(f.FieldType));
        }

        // Null when the bytes are null or fewer than the struct's size.
        public static object FromBytes(Type structType, byte[] bytes)
        {
            if (bytes == null || bytes.Length < GetStructSize(structType)) return null;
            object result = Activator.CreateInstance(structType);
            int address = 0;
            foreach (var field in Fields(structType))
            {
                var span = bytes.AsSpan(address);
                if (field.FieldType == typeof(Int16))
                    field.SetValue(result, BinaryPrimitives.ReadInt16BigEndian(span));
                else
                    field.SetValue(result, BinaryPrimitives.ReadInt32BigEndian(span));
                address += FieldSize(field.FieldType);
            }
            return result;
        }

        public static byte[] ToBytes(object structValue)
        {
            var fields = Fields(structValue.GetType());
            var bytes = new byte[GetStructSize(structValue.GetType())];
            int address = 0;
            foreach (var field in fields)
            {
                var span = bytes.AsSpan(address);
                if (field.FieldType == typeof(Int16))
                    BinaryPrimitives.WriteInt16BigEndian(span, (Int16)field.GetValue(structValue));
                else
                    BinaryPrimitives.WriteInt32BigEndian(span, (Int32)field.GetValue(structValue));
                address += FieldSize(field.FieldType);
            }
            return bytes;
        }
    }
}
