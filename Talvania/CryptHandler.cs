/*
 * Reads a whole file into memory, undoes a one-byte additive shift on every byte and returns the
 * result as an in-memory stream.
 */
namespace Talvania
{
using System.IO;

internal static class CryptHandler
{
    
    private static byte[] Discrypt(byte[] Data, byte key)
    {
        for (int i = 0; i < Data.Length; ++i)
        {
            // Byte subtraction wraps around, so 0x05 minus key 0x10 gives 0xF5. The array passed
            // in is changed in place.
            Data[i] -= key;
        }
        return Data;
    }

    public static Stream Discrypt(string FileName, byte Key)
    {
        Stream     inStream;
        inStream  = new FileStream(FileName, FileMode.Open, FileAccess.Read);
        byte[] MemBlock = new byte[inStream.Length];

        inStream.Read(MemBlock, 0, (int)inStream.Length);
        inStream.Close();

        return new MemoryStream(Discrypt(MemBlock, Key));
    }
}

}
