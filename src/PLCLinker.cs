/*
 * Reads and writes the terminal, central and parking space data blocks of an S7 PLC through the
 * shared client from AbstractPLCLinker. A read fetches a whole record: the record's byte size from
 * S7.Net's struct layout, times the zero-based slot, gives the start address, and the bytes are
 * turned back into the struct. A write goes field by field at fixed byte offsets, with each value
 * byte-swapped by BytesRevert, and covers only the fields that the calling side (central or
 * terminal) maintains. Both paths first refresh isConnected from the client and do nothing while
 * it is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;



namespace PLCLinker
{
    //======= PLC数据类型，用于区分地址信息 =======
    public enum PLCDataType
    {
        /// <summary>
        /// ReadFromPLC uses these values to pick a block. WriteToPLC uses central and terminal as
        /// the writer's role, which decides the fields it may change.
        /// </summary>
        terminal,
        central,
        parkingSpace
    };
    public class PLCLinker : AbstractPLCLinker
    {
        #region my tests
        /// <summary>
        /// Runs an endless loop on a pool task. Each round reads a TerminalStru from DB 27 at byte
        /// 0, prints it, randomizes four fields and writes the whole record back. It pauses 2 s
        /// after a failed read and between rounds. Wait keeps the caller blocked while the loop
        /// runs.
        /// </summary>
        public void test()
        {
            Random rnd = new Random();
            var task1 = Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    //测试TerminalStru
                    TerminalStru msg = new TerminalStru();
                    var read = ReadStruFromPLC(msg, 27, 0);
                    if (read == null) { System.Threading.Thread.Sleep(2000); continue; }
                    msg = (TerminalStru)read;
                    Console.WriteLine(msg.ToString());
                    System.Threading.Thread.Sleep(200);
                    msg.terminalStatus= (Int16)rnd.Next(1, 6);
                    msg.licenseCodeA = rnd.Next(3000, 9999);
                    msg.receiptNum = rnd.Next(3000, 9999);
                    msg.licVerification = (Int16)rnd.Next(1,555);
                    WriteStruToPLC(msg, 27, 0);
                    System.Threading.Thread.Sleep(2000);
                }
            });
            task1.Wait();
        }
        #endregion
        /// <summary>
        /// Stores the settings in the base fields and then connects, so a new instance has already
        /// tried to open the PLC. Because the client is shared, only the first instance's cpu, ip,
        /// rack and slot take effect.
        /// </summary>
        public PLCLinker(S7.Net.CpuType cpu, string ip, Int16 rack, Int16 slot, int terminalDB, int centralDB, int parkingSpaceDB, int terminalCount, int parkingSpaceCount)
        {
            this.cpu = cpu;
            this.ip = ip;
            this.rack = rack;
            this.slot = slot;

            this.terminalDB = terminalDB;
            this.centralDB = centralDB;
            this.parkingSpaceDB = parkingSpaceDB;

            this.terminalCount = terminalCount;
            this.parkingSpaceCount = parkingSpaceCount;
            isConnected = PLCConnect();
        }
        //字节读取函数
        private List<byte> ReadMultipleBytes(int db, int length, int startAddr = 0)//startAddr：偏移量
        {
            List<byte> result = new List<byte>();
            int start = startAddr;
            int cnt = length;
            // Reads in chunks of at most 200 bytes, moving the PLC address and shrinking the
            // remainder together. For length 450 the reads are 200, 200 and 50 bytes. A length of
            // 0 or less returns an empty list without touching the PLC.
            while (cnt > 0)
            {
                int read = Math.Min(cnt, 200);//每次读200个字节
                try
                {
                    byte[] buffer = plc.ReadBytes(S7.Net.DataType.DataBlock, db, start, read);
                    // A null chunk or a failed read discards everything read so far and returns an empty list.
                    if (buffer == null) return new List<byte>();
                    result.AddRange(buffer);
                    cnt -= read;
                    start += read;
                }
                catch
                {
                    return new List<byte>();
                }

            }
            return result;

        }
        //字节写入函数
        private S7.Net.ErrorCode WriteMultipleBytes(int db, List<byte> bytesToWrite, int startAddr = 0)
        {
            // start walks the PLC address while start - startAddr indexes the list, so the two
            // stay aligned. With startAddr 10 and 450 bytes, chunks go to addresses 10, 210 and
            // 410 from list indexes 0, 200 and 400.
            int start = startAddr;
            int cnt = bytesToWrite.Count();
            try
            {
                while (cnt > 0)
                {
                    int write = Math.Min(cnt, 200);
                    var result = plc.WriteBytes(S7.Net.DataType.DataBlock,
                        db, start, bytesToWrite.GetRange(start - startAddr, write).ToArray());
                    start += write;
                    cnt -= write;
                    // Stops at the first rejected chunk and returns its code. Chunks already sent
                    // stay written in the PLC.
                    if (!result.Equals(S7.Net.ErrorCode.NoError))
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and reported as a write error.
                Console.WriteLine(ex.Message);
                return S7.Net.ErrorCode.WriteData;
            }
            return S7.Net.ErrorCode.NoError;

        }
        //数据结构类读取
        private object ReadStruFromPLC(object obj, int db, int startAddr = 0)
        {
            // Only the type of obj is used; its field values are ignored. The byte count comes
            // from S7.Net's layout of the struct's fields, and the read starts at startAddr.
            Type type = obj.GetType();
            try
            {
                int length = S7.Net.Types.Struct.GetStructSize(type);
                var buffer = plc.ReadBytes(S7.Net.DataType.DataBlock, db, startAddr, length);
                var result = S7.Net.Types.Struct.FromBytes(type, buffer);
                if (result != null)
                {
                    return result;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Null means the read or conversion threw or produced nothing. Callers skip null
            // results.
            return null;
        }
        //数据结构类写入
        private S7.Net.ErrorCode WriteStruToPLC(object obj, int db, int startAddr = 0)
        {
            Console.WriteLine("write to PLC");
            S7.Net.ErrorCode result = S7.Net.ErrorCode.NoError;
            try
            {
                // The whole struct is serialized in field order, so every field of the record is
                // overwritten, unlike in WriteToPLC.
                List<byte> bytesToWrite = S7.Net.Types.Struct.ToBytes(obj).ToList();
                result = WriteMultipleBytes(db, bytesToWrite, startAddr);// 向plc写入数据


            }
            catch (Exception ex)
            {
                Console.WriteLine(result.ToString() + "," + ex.Message);
            }
            return result;
        }
        //int16字节反转
        private Int16 BytesRevert(Int16 num)
        {
            // BitConverter works in host byte order, and reversing the bytes gives the value with
            // its bytes swapped: 0x0102 becomes 0x0201. WriteToPLC then calls
            // BitConverter.GetBytes again, so on a little-endian host the bytes it sends are
            // big-endian, the order S7 stores values in.
            byte[] bytes = BitConverter.GetBytes(num);
            Array.Reverse(bytes);
            return BitConverter.ToInt16(bytes, 0);
        }
        //int32字节反转
        private Int32 BytesRevert(Int32 num)
        {
            // Same swap for four bytes: 0x01020304 becomes 0x04030201.
            byte[] bytes = BitConverter.GetBytes(num);
            Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }
        /// <summary>
        /// Hides the base method rather than overriding it, so a call through an AbstractPLCLinker
        /// reference runs the base version. Both versions leave isConnected equal to the result.
        /// </summary>
        new public bool PLCConnect()
        {
            isConnected = base.PLCConnect();
            return isConnected;
        }
        public override List<object> ReadFromPLC(PLCDataType whichToRead, int index)
        {
            // Refreshing the flag from the client lets a caller notice a dropped link and call
            // PLCConnect again. While the flag is false the list comes back empty.
            isConnected = plc.IsConnected;
            var ret = new List<Object>();
            if (isConnected)
            {
                switch (whichToRead)
                {



                    // The central block is read as one MainBlockStru from byte 0; index is
                    // ignored.
                    case PLCDataType.central:

                        MainBlockStru mainMSG = new MainBlockStru();
                        var MsgfromCS1 = ReadStruFromPLC(mainMSG, centralDB);//terminal:为主动端DB块，固定，centerDB为中央端DB块
                        if (MsgfromCS1 != null)
                        {
                            ret.Add(MsgfromCS1);
                        }

                        break;
                    case PLCDataType.terminal:

                        var terminalMSG = new TerminalStru();
                        // An index from 1 to terminalCount reads that one terminal. Any other
                        // value, such as 0, reads all terminals in order. For index 3 the start is
                        // 2 times the 36-byte TerminalStru size, which is byte 72.
                        if (index > 0 && index <= terminalCount)
                        {
                            var MsgfromCS = ReadStruFromPLC(terminalMSG, terminalDB, S7.Net.Types.Struct.GetStructSize(terminalMSG.GetType()) * (index - 1));
                            if (MsgfromCS != null)
                            {
                                ret.Add(MsgfromCS);
                            }
                        }
                        else
                        {
                            // Failed records are skipped, so the list can be shorter than
                            // terminalCount, and positions in it need not match terminal numbers.
                            for (int i = 0; i < terminalCount; i++)
                            {
                                var MsgfromCS = ReadStruFromPLC(terminalMSG, terminalDB, S7.Net.Types.Struct.GetStructSize(terminalMSG.GetType()) * i);
                                if (MsgfromCS != null)
                                {
                                    ret.Add(MsgfromCS);
                                }
                            }

                        }
                        break;
                    case PLCDataType.parkingSpace:

                        var parkingSpaceMSG = new ParkingSpaceStru();
                        // Same selection as for terminals, with a 24-byte ParkingSpaceStru record,
                        // so index 2 starts at byte 24.
                        if (index > 0 && index <= parkingSpaceCount)
                        {
                            var MsgfromCS = ReadStruFromPLC(parkingSpaceMSG, parkingSpaceDB, S7.Net.Types.Struct.GetStructSize(parkingSpaceMSG.GetType()) * (index - 1));
                            if (MsgfromCS != null)
                            {
                                ret.Add(MsgfromCS);
                            }
                        }
                        else
                        {
                            // Issues one separate PLC read per space, skipping any that fail.
                            for (int i = 0; i < parkingSpaceCount; i++)
                            {
                                var MsgfromCS = ReadStruFromPLC(parkingSpaceMSG, parkingSpaceDB, S7.Net.Types.Struct.GetStructSize(parkingSpaceMSG.GetType()) * i);
                                if (MsgfromCS != null)
                                {
                                    ret.Add(MsgfromCS);
                                }
                            }
                        }
                        break;

                    default:
                        Console.WriteLine("wrong type");
                        break;
                } //======= 来自PLC读取逻辑结束 ======
            }//end if(isConnected)

            return ret;
        }

        /// <summary>
        /// Returns false for a null message, a dropped link, an unknown message type, an
        /// out-of-range ID or a rejected write. The message type picks the block and whoami picks
        /// the fields that may be written. MainBlockStru and ParkingSpaceStru are accepted only
        /// from the central side.
        /// </summary>
        public override bool WriteToPLC(object abstractPLCMsg, PLCDataType whoami)
        {
            isConnected = plc.IsConnected;
            if (abstractPLCMsg == null) return false;
            if (!isConnected)
            {
                return false;
            }
            if (abstractPLCMsg.GetType().Equals(typeof(TerminalStru)))
            {
                var msg = (TerminalStru)abstractPLCMsg;

                if (msg.terminalID < 1 || msg.terminalID > terminalCount)
                {
                    return false;
                }

                // 36 is the byte size of one TerminalStru (ten Int16 and four Int32 fields), so
                // terminal 2 starts at byte 36. The field offsets below follow the struct's field
                // order, e.g. paymentStatus at 22 and licVerification at 24.
                int offset = 36 * (msg.terminalID - 1);
                // Each side writes only the fields it maintains. A field set to -1 is left
                // unchanged in the PLC. Any field write the PLC rejects makes the result false.
                bool written = true;
                // Fields of a new TerminalStru start at 0, not -1, so a caller must set to -1
                // every field it does not want written. terminalID itself is never written.
                if (whoami == PLCDataType.central)
                {//======= 中央监控系统维护的数据 =========
                    if (msg.paymentStatus != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 22 + offset, BitConverter.GetBytes(BytesRevert(msg.paymentStatus))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.licVerification != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 24 + offset, BitConverter.GetBytes(BytesRevert(msg.licVerification))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.parkingFee != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 26 + offset, BitConverter.GetBytes(BytesRevert(msg.parkingFee))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.userType != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 28 + offset, BitConverter.GetBytes(BytesRevert(msg.userType))).Equals(S7.Net.ErrorCode.NoError);
                }
                else if (whoami == PLCDataType.terminal)
                {//======= 终端维护的数据 =========
                    // Fields are written one at a time, and writing continues after a failure, so
                    // a false result can still leave both earlier and later fields changed.
                    if (msg.btnStatus != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 4 + offset, BitConverter.GetBytes(BytesRevert(msg.btnStatus))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.terminalStatus != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 2 + offset, BitConverter.GetBytes(BytesRevert(msg.terminalStatus))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.licenseCodeA != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 6 + offset, BitConverter.GetBytes(BytesRevert(msg.licenseCodeA))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.licenseCodeB != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 10 + offset, BitConverter.GetBytes(BytesRevert(msg.licenseCodeB))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.licenseCodeC != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 14 + offset, BitConverter.GetBytes(BytesRevert(msg.licenseCodeC))).Equals(S7.Net.ErrorCode.NoError);
                    if (msg.receiptNum != -1)
                        written &= plc.WriteBytes(S7.Net.DataType.DataBlock, terminalDB, 18 + offset, BitConverter.GetBytes(BytesRevert(msg.receiptNum))).Equals(S7.Net.ErrorCode.NoError);
                }
                if (!written)
                {
                    return false;
                }
            }
            else if (abstractPLCMsg.GetType().Equals(typeof(MainBlockStru)) && whoami == PLCDataType.central)
            {//写主块地址需要添加偏移量
                var msg = (MainBlockStru)abstractPLCMsg;

                // Only licenseReceived is written. mainBlockOffset, 18, is its byte position after
                // the nine Int16 fields that precede it in MainBlockStru.
                var ret = plc.WriteBytes(S7.Net.DataType.DataBlock, centralDB, mainBlockOffset, BitConverter.GetBytes(BytesRevert(msg.licenseReceived)));
                if (!ret.Equals(S7.Net.ErrorCode.NoError))
                {
                    return false;
                }
            }
            else if (abstractPLCMsg.GetType().Equals(typeof(ParkingSpaceStru)) && whoami == PLCDataType.central)
            {
                var msg = (ParkingSpaceStru)abstractPLCMsg;
                // Only spaceStatus is written. parkingSpace selects the record and must be from 1
                // to parkingSpaceCount.
                if (msg.parkingSpace < 1 || msg.parkingSpace > parkingSpaceCount)
                {
                    return false;
                }
                // Space n's status is at 24 * (n - 1) + 18, e.g. space 2 gives byte 42.
                int offset = 24 * (msg.parkingSpace - 1) + parkingSpaceOffset;
                var ret = plc.WriteBytes(S7.Net.DataType.DataBlock, parkingSpaceDB, offset, BitConverter.GetBytes(BytesRevert(msg.spaceStatus)));
                if (!ret.Equals(S7.Net.ErrorCode.NoError))
                {
                    return false;
                }
            }
            else
            {
                // Reached by any other message type, and by a MainBlockStru or ParkingSpaceStru
                // sent from the terminal side.
                return false;
            }
            return true;
        }
    }
}
