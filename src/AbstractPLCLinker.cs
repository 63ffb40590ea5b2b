/*
 * Holds the connection settings, data block numbers and record counts that subclasses fill in, and
 * owns the S7.Net client used by every read and write. PLCConnect must succeed before the abstract
 * read and write methods can reach the PLC.
 */
using System;
using System.Collections.Generic;
namespace PLCLinker
{
    abstract public class AbstractPLCLinker : PLCS7
    {
        public bool isConnected = false;
        public bool isClosing = false;
        protected const int mainBlockOffset = 18;
        protected const int parkingSpaceOffset = 18;

        protected S7.Net.CpuType cpu;
        protected string ip;
        protected Int16 rack;
        protected Int16 slot;

        protected int terminalDB;
        protected int centralDB;
        protected int parkingSpaceDB;

        protected int terminalCount;
        protected int parkingSpaceCount;
        /// <summary>
        /// Static, so every instance shares one client. It is created on the first PLCConnect with
        /// that instance's settings and reused afterwards.
        /// </summary>
        protected static S7.Net.Plc plc = null;
        abstract public List<object> ReadFromPLC(PLCDataType whichToRead, int index);
        abstract public bool WriteToPLC(object abstractPLCMsg, PLCDataType whoami);
        public bool PLCConnect()
        {
            if (plc == null)
            {
                plc = new S7.Net.Plc(cpu, ip, rack, slot);
            }
            if (plc != null)
            {
                // Open is called on every attempt, so a retry after a failure reuses the existing
                // client.
                S7.Net.ErrorCode err = plc.Open();
                if (err.Equals(S7.Net.ErrorCode.NoError))
                {
                    Console.WriteLine("connected");
                    isConnected = true;
                }
                else
                {
                    Console.WriteLine("connection error");
                    isConnected = false;
                }
            }
            else
            {
                isConnected = false;
            }
            return isConnected;
        }
        public void PLCDisconnect()
        {
            if(plc!=null)
            plc.Close();
        }
    }
}
