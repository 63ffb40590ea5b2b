/*
 * Holds the helpers the linker tests share and checks Program's two cycles by replaying their
 * random draws. MainLinker builds a linker with fixed settings. Terminal and Space read one record
 * by index and fail unless exactly one comes back. A fresh Random with the same seed gives the
 * same sequence, so the expected values are drawn in the order the cycle is expected to draw them.
 */
using System;
using Xunit;

namespace PLCLinker.Tests
{
    // plc is static, so every test shares one stand-in PLC: they all run in one collection.
    [Collection("plc")]
    public class ProgramTests
    {
        internal static PLCLinker MainLinker()
        {
            return new PLCLinker(S7.Net.CpuType.S71500, "192.168.0.1", 0, 1, 18, 22, 20, 6, 200);
        }

        internal static TerminalStru Terminal(AbstractPLCLinker pl, int index)
        {
            return (TerminalStru)Assert.Single(pl.ReadFromPLC(PLCDataType.terminal, index));
        }

        internal static ParkingSpaceStru Space(AbstractPLCLinker pl, int index)
        {
            return (ParkingSpaceStru)Assert.Single(pl.ReadFromPLC(PLCDataType.parkingSpace, index));
        }

        [Fact]
        public void TerminalCycleWritesTheSeededValuesAndKeepsLicenseCodeB()
        {
            var pl = MainLinker();
            // licenseCodeB gets a known value, 4321, while -1 leaves the other fields as they are.
            // The cycle must not change it.
            pl.WriteToPLC(new TerminalStru { terminalID = 1, terminalStatus = -1, btnStatus = -1, licenseCodeA = -1, licenseCodeB = 4321, licenseCodeC = -1, receiptNum = -1 }, PLCDataType.terminal);

            Program.terminalDBTest(pl, new Random(7));

            var seed = new Random(7);
            var record = Terminal(pl, 1);
            // Next(100, 999) gives 100 to 998. The five draws must match terminalStatus,
            // btnStatus, licenseCodeA, licenseCodeC and receiptNum in this order.
            Assert.Equal(seed.Next(100, 999), record.terminalStatus);
            Assert.Equal(seed.Next(100, 999), record.btnStatus);
            Assert.Equal(seed.Next(100, 999), record.licenseCodeA);
            Assert.Equal(seed.Next(100, 999), record.licenseCodeC);
            Assert.Equal(seed.Next(100, 999), record.receiptNum);
            Assert.Equal(4321, record.licenseCodeB);
        }

        [Fact]
        public void ParkingSpaceCycleWritesTheSeededStatusToTheSeededSpace()
        {
            var pl = MainLinker();
            pl.WriteToPLC(new ParkingSpaceStru { parkingSpace = 1, spaceStatus = 9 }, PLCDataType.central);
            pl.WriteToPLC(new ParkingSpaceStru { parkingSpace = 2, spaceStatus = 9 }, PLCDataType.central);

            Program.parkingSpaceDBTest(pl, new Random(3));

            var seed = new Random(3);
            // Next(1, 3) picks space 1 or 2, and Next(0, 3) picks a status from 0 to 2. Both
            // spaces start at 9, so whichever one is drawn shows that a write happened.
            int space = seed.Next(1, 3);
            Assert.Equal(seed.Next(0, 3), Space(pl, space).spaceStatus);
        }
    }
}
