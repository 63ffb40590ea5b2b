/*
 * Declares the connect, disconnect, read and write operations that AbstractPLCLinker supplies or
 * leaves abstract.
 */
using System.Collections.Generic;
namespace PLCLinker
{
    interface PLCS7
    {
        bool PLCConnect();
        void PLCDisconnect();
        bool WriteToPLC(object abstractPLCMsg, PLCDataType whoami);
        List<object> ReadFromPLC(PLCDataType whichToRead, int index);
    }

}
