/*
 * Connects to one PLC of the S71500 CPU type with terminal block 18, central block 22, parking
 * space block 20, six terminals and 200 spaces, then runs terminalDBTest every 500 ms.
 * parkingSpaceDBTest follows the same pattern for parking spaces. Each test either reconnects, or
 * reads, prints and writes random values. It learns of a lost link only because ReadFromPLC and
 * WriteToPLC refresh isConnected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PLCLinker
{
    class Program
    {
        static void Main(string[] args)
        {
            AbstractPLCLinker pl = new PLCLinker(S7.Net.CpuType.S71500, "192.168.0.1", 0, 1, 18, 22, 20, 6, 200);
            Random rnd = new Random();
            var task1 = Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    terminalDBTest(pl, rnd);
                    System.Threading.Thread.Sleep(500);
                }

            });
            task1.Wait();
        }
        public static void parkingSpaceDBTest(AbstractPLCLinker pl, Random rnd)
        {
            if (!pl.isConnected)
            {//尝试重连
                pl.PLCConnect();
            }
            else
            {//连接成功
                List<object> list = pl.ReadFromPLC(PLCDataType.parkingSpace, 1);
                list.AddRange(pl.ReadFromPLC(PLCDataType.parkingSpace, 2));
                foreach (var item in list)
                {
                    ParkingSpaceStru model = (ParkingSpaceStru)item;
                    Console.WriteLine(model.ToString());

                }

                ParkingSpaceStru model1 = new ParkingSpaceStru();
                // Next's upper bound is exclusive, so the space is 1 or 2 and the status is 0 to
                // 2. The other fields stay 0 but are not written, because only spaceStatus is
                // sent.
                model1.parkingSpace = (Int16)rnd.Next(1, 3);
                model1.spaceStatus = (Int16)rnd.Next(0, 3);
                pl.WriteToPLC(model1, PLCDataType.central);
                Console.WriteLine("写入状态值");


            }
        }
        public static void terminalDBTest(AbstractPLCLinker pl, Random rnd)
        {
            if (!pl.isConnected)
            {//尝试重连
                pl.PLCConnect();
            }
            else
            {//连接成功
                List<object> list = pl.ReadFromPLC(PLCDataType.terminal, 1);
                foreach (var item in list)
                {
                    // The unboxing cast matches because the terminal branch of ReadFromPLC adds
                    // only TerminalStru values.
                    TerminalStru model1 = (TerminalStru)item;
                    Console.WriteLine(model1.ToString());

                }


                TerminalStru model = new TerminalStru();
                model.terminalID = 1;
                model.terminalStatus = (Int16)rnd.Next(100, 999);
                model.btnStatus = (Int16)rnd.Next(100, 999);
                model.licenseCodeA = rnd.Next(100, 999);
                // -1 leaves licenseCodeB unchanged in the PLC. The central-side fields stay 0 but
                // are skipped, because the writer is the terminal side.
                model.licenseCodeB = -1;
                model.licenseCodeC = rnd.Next(100, 999);
                model.receiptNum = rnd.Next(100, 999);
                pl.WriteToPLC(model, PLCDataType.terminal);


            }
        }

    }



}
