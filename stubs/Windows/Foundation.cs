// Stand-in for Windows.Foundation, Windows.Storage.Streams and Windows.Security.Cryptography:
// the members that zbletool calls.
using System.IO;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    /// <summary>
    /// Exposes its bytes as Bytes; the real IBuffer has Length and Capacity instead.
    /// </summary>
    public interface IBuffer
    {
        byte[] Bytes { get; }
    }

    internal class Buffer : IBuffer
    {
        public Buffer(byte[] bytes) { Bytes = bytes; }
        public byte[] Bytes { get; }
    }

    public class DataWriter
    {
        private MemoryStream _stream = new MemoryStream();

        public void WriteBytes(byte[] value) => _stream.Write(value, 0, value.Length);

        public IBuffer DetachBuffer()
        {
            var buffer = new Buffer(_stream.ToArray());
            _stream = new MemoryStream();
            return buffer;
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(Windows.Storage.Streams.IBuffer buffer, out byte[] value)
        {
            value = (byte[])buffer.Bytes.Clone();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>Lets the namespace resolve; .NET 10 has none.</summary>
    public static class WindowsRuntimeBufferExtensions
    {
    }
}
