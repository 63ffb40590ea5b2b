// Stand-in for the S7.Net library's Plc and for the PLC device itself: it opens no socket and
// keeps every data block in memory for the life of this object, one call at a time.
using System;
using System.Collections.Generic;

namespace S7.Net
{
    public class Plc
    {
        private readonly Dictionary<int, byte[]> dataBlocks = new Dictionary<int, byte[]>();

        public Plc(CpuType cpu, string ip, Int16 rack, Int16 slot)
        {
        }

        public bool IsConnected { get; private set; }

        public ErrorCode Open()
        {
            IsConnected = true;
            return ErrorCode.NoError;
        }

        public void Close()
        {
            IsConnected = false;
        }

        // A byte that was never written reads 0; while closed the answer is null.
        public byte[] ReadBytes(DataType dataType, int db, int startByteAdr, int count)
        {
            lock (dataBlocks)
            {
                if (!IsConnected) return null;
                var result = new byte[count];
                if (dataBlocks.TryGetValue(db, out var block) && startByteAdr < block.Length)
                {
                    Array.Copy(block, startByteAdr, result, 0, Math.Min(count, block.Length - startByteAdr));
                }
                return result;
            }
        }

        public ErrorCode WriteBytes(DataType dataType, int db, int startByteAdr, byte[] value)
        {
            lock (dataBlocks)
            {
                if (!IsConnected) return ErrorCode.ConnectionError;
                dataBlocks.TryGetValue(db, out var block);
                block ??= new byte[0];
                if (block.Length < startByteAdr + value.Length)
                {
                    Array.Resize(ref block, startByteAdr + value.Length);
                    dataBlocks[db] = block;
                }
                value.CopyTo(block, startByteAdr);
                return ErrorCode.NoError;
            }
        }
    }
}
