// Stand-in for the enums of the S7.Net library: only the values that src/ uses.
namespace S7.Net
{
    public enum CpuType
    {
        S71500
    }

    public enum DataType
    {
        DataBlock
    }

    public enum ErrorCode
    {
        NoError,
        // Answered by a write on a closed connection.
        ConnectionError,
        // Returned by the linker when a write throws.
        WriteData
    }
}
