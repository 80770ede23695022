/*
 * Connects as a client to a named pipe on the local machine and exchanges strings, each framed as
 * a two-byte big-endian length followed by UTF-16 bytes. Connect must run before SendMessage or
 * ReadMessage, because it creates the pipe stream and both StreamString wrappers over it. Sends
 * are serialized by a lock so frames from different threads do not interleave, while reads take no
 * lock.
 */
using System;
using System.Text;
using System.IO.Pipes;
using System.IO;

public class NamedPipeClient
{
    private string pipeName;
    private PipeDirection direction;
    public NamedPipeClientStream client;

    private StreamString _sendStream;
    private StreamString _readStream;

    public bool isConnected
    {
        get
        {
            return client != null && client.IsConnected;
        }
    }
    /// <summary>
    /// Held only around SendMessage, so a length prefix and its payload are written as one unit.
    /// </summary>
    private object _lock = new object();
    public NamedPipeClient(string pipeName, PipeDirection direction)
    {
        this.pipeName = pipeName;
        this.direction = direction;
    }

    public void Connect()
    {
        // The server name "." is the local machine, and Connect blocks until the server accepts.
        client = new NamedPipeClientStream(".", pipeName, direction);
        Console.WriteLine(string.Format("{0}:Connecting to server...\n", pipeName));
        client.Connect();
        Console.WriteLine(string.Format("{0}:Connect successfully\n", pipeName));

        // Both wrappers share the same stream and differ only in which one each method uses.
        _sendStream = new StreamString(client);
        _readStream = new StreamString(client);
    }

    public void Disconnect()
    {
        client.Dispose();
    }

    public void SendMessage(string message)
    {
        lock (_lock)
        {
            _sendStream.WriteString(message);
        }
    }

    public string ReadMessage()
    {
        return _readStream.ReadString();
    }


    public class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            // The high byte is read first, so bytes 1 and 44 give 1*256+44 = 300.
            int len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            if (len > 0)
            {
                var inBuffer = new byte[len];
                int read = 0;
                // Read may return fewer bytes than asked, so the loop continues until len bytes
                // arrive or the stream ends.
                while (read < len)
                {
                    int count = ioStream.Read(inBuffer, read, len - read);
                    if (count <= 0)
                        break;
                    read += count;
                }

                return streamEncoding.GetString(inBuffer);
            }
            else
            {
                return String.Empty;
            }


        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The prefix can hold at most 65535, so longer payloads are cut to that many bytes.
            if (len > UInt16.MaxValue)
            {
                len = UInt16.MaxValue;
            }
            // For example, a length of 300 is written as 1 then 44.
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            return outBuffer.Length + 2;
        }
    }
}
