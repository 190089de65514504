/*
 * Reads and writes strings framed as a two-byte big-endian length followed by UTF-16 little-endian
 * bytes. WriteString and ReadString mirror each other. readBytes loops until it has the requested
 * count, because a stream read may return less. End of stream at any point makes ReadString return
 * null instead of a partial string.
 */
using System.Text;
namespace XmlViewer
{
    /// <summary>
    /// パイプ上の文字列の読み書き（2バイトの長さ＋UTF-16のバイト列）
    /// </summary>
    public class StreamString
    {
        private Stream ioStream;
        /// <summary>
        /// The default UnicodeEncoding is little-endian, and GetBytes adds no byte order mark, so
        /// only the text itself is framed.
        /// </summary>
        private UnicodeEncoding streamEncoding = new UnicodeEncoding();

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
        }

        /// <summary>
        /// 1つの文字列を読む。ストリームが終わっていればnullを返す
        /// </summary>
        /// <returns></returns>
        public string? ReadString()
        {
            byte[]? lengthBytes = readBytes(2);
            if (lengthBytes == null)
            {
                return null;
            }
            // The high byte comes first. For example, bytes 0x01 and 0x2C give 256 + 44 = 300
            // bytes, which is 150 characters. A length of 0 reads an empty array and yields "".
            byte[]? inBuffer = readBytes(lengthBytes[0] * 256 + lengthBytes[1]);
            return inBuffer == null ? null : streamEncoding.GetString(inBuffer);
        }

        /// <summary>
        /// 1つの文字列を書き、書いたバイト数を返す
        /// </summary>
        /// <param name="outString"></param>
        /// <returns></returns>
        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The reader takes these two bytes as the whole length, so a string is read back
            // intact only if its UTF-16 form is at most 65535 bytes.
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            // Flushing after each string lets the other end read it without waiting for more data.
            ioStream.Flush();
            // The count includes the two header bytes: "abc" is 6 bytes plus 2, which returns 8.
            return len + 2;
        }

        private byte[]? readBytes(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = ioStream.Read(buffer, offset, count - offset);
                // Read returning 0 means the stream has ended, so the whole read gives null.
                if (read == 0)
                {
                    return null;
                }
                offset += read;
            }
            return buffer;
        }
    }
}
