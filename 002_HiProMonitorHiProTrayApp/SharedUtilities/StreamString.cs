using System;
using System.IO;
using System.Text;

namespace HiProMonitor.SharedUtilities
{
    /// <summary>
    /// Reads and writes whole strings over a stream, each framed by its length in bytes.
    /// </summary>
    public class StreamString
    {
        private Stream ioStream;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
        }

        /// <summary>
        /// The command as the number string that the other side parses.
        /// </summary>
        public static string SendCmd(PipeCommands cmd)
        {
            return ((int)cmd).ToString();
        }

        /// <summary>
        /// Reads one string; throws EndOfStreamException when the other side has closed.
        /// </summary>
        public string ReadString()
        {
            int length = BitConverter.ToInt32(ReadBytes(4), 0);
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        public int WriteString(string outString)
        {
            byte[] data = Encoding.UTF8.GetBytes(outString);
            ioStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            ioStream.Write(data, 0, data.Length);
            ioStream.Flush();
            return data.Length;
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = ioStream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }
    }
}
