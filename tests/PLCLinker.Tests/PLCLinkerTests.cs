/*
 * Runs PLCLinker against the in-memory Plc through ReadFromPLC and WriteToPLC. It checks lookup of
 * records by index, which fields the terminal side and the central side may each write, that a
 * field set to -1 is left untouched, that bad messages are refused, and how a dropped connection
 * recovers. Every linker comes from the ProgramTests helpers, and those share one static PLC, so a
 * test may see values from earlier tests. That is why tests take a snapshot of a record first and
 * compare against it plus their own changes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static PLCLinker.Tests.ProgramTests;

namespace PLCLinker.Tests
{
    [Collection("plc")]
    public class PLCLinkerTests
    {
        /// <summary>
        /// Each field gets its own value: 11 to 23 for the Int16 fields and six-digit numbers for
        /// the licence codes and receipt. A comparison then shows exactly which fields a write
        /// carried over.
        /// </summary>
        private static TerminalStru Filled(Int16 terminalID)
        {
            return new TerminalStru
            {
                terminalID = terminalID, terminalStatus = 11, btnStatus = 12, licenseCodeA = 130013, licenseCodeB = 140014,
                licenseCodeC = 150015, receiptNum = 160016, paymentStatus = 17, licVerification = 18, parkingFee = 19,
                userType = 20, coordX = 21, coordY = 22, groundStatus = 23
            };
        }

        /// <summary>
        /// Every field the linker may write is -1, which the tests expect it to skip, so the record
        /// stays as it was. coordX, coordY and groundStatus stay 0, and no test expects them to be
        /// written.
        /// </summary>
        private static TerminalStru Skipping(Int16 terminalID)
        {
            return new TerminalStru
            {
                terminalID = terminalID, terminalStatus = -1, btnStatus = -1, licenseCodeA = -1, licenseCodeB = -1, licenseCodeC = -1,
                receiptNum = -1, paymentStatus = -1, licVerification = -1, parkingFee = -1, userType = -1
            };
        }

        [Fact]
        public void ReadFromPLCReadsOneRecordAtItsOffsetOrAllInOrder()
        {
            var pl = MainLinker();
            // Terminals 1 to 6 get only a terminalStatus of 101 to 106; the -1 fields keep what
            // the shared PLC already held.
            for (Int16 n = 1; n <= 6; n++)
            {
                var msg = Skipping(n);
                msg.terminalStatus = (Int16)(100 + n);
                pl.WriteToPLC(msg, PLCDataType.terminal);
            }
            // Spaces 1 to 200 are written through the central side but read back below as
            // PLCDataType.parkingSpace.
            for (Int16 n = 1; n <= 200; n++)
            {
                pl.WriteToPLC(new ParkingSpaceStru { parkingSpace = n, spaceStatus = (Int16)(1000 + n) }, PLCDataType.central);
            }

            // An index in range returns just that record: terminal 3 holds 100 + 3 = 103.
            Assert.Equal(103, Terminal(pl, 3).terminalStatus);
            Assert.Equal(1200, Space(pl, 200).spaceStatus);
            var terminals = Enumerable.Range(101, 6).ToList();
            var spaces = Enumerable.Range(1001, 200).ToList();
            // Index 0 and index 7, one past the last terminal, are both expected to return all six
            // records in order, so the statuses must read 101 to 106.
            foreach (int index in new[] { 0, 7 })
            {
                Assert.Equal(terminals, pl.ReadFromPLC(PLCDataType.terminal, index).Select(r => (int)((TerminalStru)r).terminalStatus));
            }
            // In the same way, 0 and 201 return all 200 spaces, with statuses 1001 to 1200.
            foreach (int index in new[] { 0, 201 })
            {
                Assert.Equal(spaces, pl.ReadFromPLC(PLCDataType.parkingSpace, index).Select(r => (int)((ParkingSpaceStru)r).spaceStatus));
            }
        }

        [Fact]
        public void TerminalSideWritesItsFieldsToTheRecordAndSkipsMinusOne()
        {
            var pl = MainLinker();
            // Snapshot taken before the write, because the shared PLC may already hold values from
            // other tests.
            var expected = Terminal(pl, 2);
            var msg = Filled(2);

            Assert.True(pl.WriteToPLC(msg, PLCDataType.terminal));

            // Only the six terminal-side fields may change. The central-side values and
            // coordinates in Filled(2) must not reach the record.
            expected.terminalStatus = msg.terminalStatus;
            expected.btnStatus = msg.btnStatus;
            expected.licenseCodeA = msg.licenseCodeA;
            expected.licenseCodeB = msg.licenseCodeB;
            expected.licenseCodeC = msg.licenseCodeC;
            expected.receiptNum = msg.receiptNum;
            Assert.Equal(expected, Terminal(pl, 2));
            // A write of all -1 still returns true but changes nothing.
            Assert.True(pl.WriteToPLC(Skipping(2), PLCDataType.terminal));
            Assert.Equal(expected, Terminal(pl, 2));
        }

        [Fact]
        public void CentralSideWritesItsFieldsToTheRecordAndSkipsMinusOne()
        {
            var pl = MainLinker();
            var expected = Terminal(pl, 4);
            var msg = Filled(4);

            Assert.True(pl.WriteToPLC(msg, PLCDataType.central));

            // The central side carries over just these four fields; the terminal-side values in
            // Filled(4) are ignored.
            expected.paymentStatus = msg.paymentStatus;
            expected.licVerification = msg.licVerification;
            expected.parkingFee = msg.parkingFee;
            expected.userType = msg.userType;
            Assert.Equal(expected, Terminal(pl, 4));
            Assert.True(pl.WriteToPLC(Skipping(4), PLCDataType.central));
            Assert.Equal(expected, Terminal(pl, 4));
        }

        // Reads the main block back through ReadFromPLC(central), which reads the central DB.
        [Fact]
        public void CentralWritesOnlyLicenseReceivedAndSpaceStatus()
        {
            var pl = MainLinker();
            // Index 0 on central yields exactly one record, a MainBlockStru.
            var main = (MainBlockStru)Assert.Single(pl.ReadFromPLC(PLCDataType.central, 0));
            var space = Space(pl, 7);

            // Of the five fields set here, only licenseReceived (33) may reach the main block.
            Assert.True(pl.WriteToPLC(new MainBlockStru { terminalID = 1, sweepLaserStatus = 2, licenseReceived = 33, localAutoMode = 4, processCompleted = 5 }, PLCDataType.central));
            // parkingSpace selects space 7, and only spaceStatus 44 may change; length, coordY,
            // receiptNum and both wheelbases are dropped.
            Assert.True(pl.WriteToPLC(new ParkingSpaceStru { parkingSpace = 7, length = 1, coordY = 2, receiptNum = 300003, spaceStatus = 44, frontWheelbase = 5, rearWheelbase = 6 }, PLCDataType.central));

            main.licenseReceived = 33;
            space.spaceStatus = 44;
            Assert.Equal(main, Assert.Single(pl.ReadFromPLC(PLCDataType.central, 0)));
            Assert.Equal(space, Space(pl, 7));
        }

        [Fact]
        public void RefusedMessagesReturnFalseAndWriteNothing()
        {
            var pl = MainLinker();
            // Snapshot of all three areas, used to show that none of the refused writes below
            // touched any of them.
            var before = new[] { PLCDataType.terminal, PLCDataType.parkingSpace, PLCDataType.central }.Select(t => pl.ReadFromPLC(t, 0)).ToList();

            // Refused cases: a null message; terminal IDs 0 and 7, outside the six terminals; a
            // main block or a parking space sent as terminal; space numbers 0 and 201, outside 1
            // to 200; and a ParkStru sent as central.
            Assert.False(pl.WriteToPLC(null, PLCDataType.central));
            Assert.False(pl.WriteToPLC(Filled(0), PLCDataType.terminal));
            Assert.False(pl.WriteToPLC(Filled(7), PLCDataType.central));
            Assert.False(pl.WriteToPLC(new MainBlockStru { licenseReceived = 9 }, PLCDataType.terminal));
            Assert.False(pl.WriteToPLC(new ParkingSpaceStru { parkingSpace = 1, spaceStatus = 9 }, PLCDataType.terminal));
            Assert.False(pl.WriteToPLC(new ParkingSpaceStru { parkingSpace = 0, spaceStatus = 9 }, PLCDataType.central));
            Assert.False(pl.WriteToPLC(new ParkingSpaceStru { parkingSpace = 201, spaceStatus = 9 }, PLCDataType.central));
            Assert.False(pl.WriteToPLC(new ParkStru { endPointNo = 1 }, PLCDataType.central));

            Assert.Equal(before, new[] { PLCDataType.terminal, PLCDataType.parkingSpace, PLCDataType.central }.Select(t => pl.ReadFromPLC(t, 0)).ToList());
        }

        [Fact]
        public void DisconnectedLinkerRefusesUntilTheCycleReconnectsTheSharedPlc()
        {
            var pl = MainLinker();
            // A second linker over the same static PLC, used to read after pl's own state has
            // changed.
            var other = MainLinker();
            var record = Terminal(pl, 1);

            // Once disconnected, a read gives an empty result and a write returns false.
            pl.PLCDisconnect();
            Assert.Empty(pl.ReadFromPLC(PLCDataType.terminal, 1));
            Assert.False(pl.WriteToPLC(Filled(1), PLCDataType.terminal));
            Assert.False(pl.isConnected);

            // One terminal cycle run with pl is expected to reconnect it. Record 1, read through
            // the other linker, must still equal the snapshot taken before the disconnect.
            Program.terminalDBTest(pl, new Random(1));

            Assert.True(pl.isConnected);
            Assert.Equal(record, Terminal(other, 1));
        }

        [Fact]
        public void TestLoopWritesATerminalStatusToDB27()
        {
            // This differs from MainLinker only in its fifth argument, 27 instead of 18.
            var linker = new PLCLinker(S7.Net.CpuType.S71500, "192.168.0.1", 0, 1, 27, 22, 20, 6, 200);

            // linker.test runs on its own long-running thread and is never awaited. The test only
            // polls the record it writes.
            Task.Factory.StartNew(linker.test, TaskCreationOptions.LongRunning);

            // Polls for up to 10 seconds until terminal 1 shows a status from 1 to 5.
            Assert.True(SpinWait.SpinUntil(() => Terminal(linker, 1).terminalStatus is >= 1 and <= 5, TimeSpan.FromSeconds(10)));
        }
    }
}
