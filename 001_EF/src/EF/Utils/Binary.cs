/*----------------------------------------------------------------*/
/*---------------------	二进制流类			 ---------------------*/
/*----------------------------------------------------------------*/
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

namespace EF.Utils
{
    /// <summary>
    /// 二进制类
    /// 特殊情况：int  short  使用了网络地址表述，这种字节序处理 在其他语言 如 c#  c++ 可能不相同
    /// </summary>
    public class Binary
    {
        /// <summary>
        /// One MemoryStream backs both the writer and the reader, so they share a single Position:
        /// after writing, call ResetPosition before reading the same bytes back.
        /// </summary>
        private MemoryStream stream;
        private BinaryWriter writer;
        private BinaryReader reader;

        /// <summary>
        /// 当前读写位置
        /// </summary>
        public long Position { get { return stream.Position; } }

        public long Length { get { return stream.Length; } }

        /// <summary>
        /// After writes with no ResetPosition, Position equals Length, so this is false until the
        /// position is moved back.
        /// </summary>
        public bool Readable { get { return stream.Length > stream.Position; } }

        /// <summary>
        /// When true, WriteInt, WriteShort, ReadInt and ReadShort use network (big-endian) byte
        /// order; the long, float and double methods ignore it and keep BinaryWriter's
        /// little-endian layout.
        /// </summary>
        public bool isChange = true;


        public Binary()
        {
            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
            reader = new BinaryReader(stream);
        }

        /// <summary>
        /// A MemoryStream over an existing array has a fixed size: reading starts at offset 0, and
        /// writes overwrite the array in place and cannot grow past its length.
        /// </summary>
        public Binary(byte[] buff)
        {
            stream = new MemoryStream(buff);
            writer = new BinaryWriter(stream);
            reader = new BinaryReader(stream);
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            // Closing the writer also closes the shared stream; the instance cannot be read or
            // written afterwards.
            writer.Close();
            reader.Close();
            stream.Close();
        }

        /// <summary>
        /// 写入整型
        /// </summary>
        /// <param name="value"></param>
        public void WriteInt(int value)
        {
            // HostToNetworkOrder followed by GetBytes yields big-endian bytes on any host:
            // WriteInt(1) emits 00 00 00 01, while the plain path emits 01 00 00 00.
            if (isChange)
                writer.Write(System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)));
            else
                writer.Write(value);
        }
        /// <summary>
        /// 写入短整型
        /// </summary>
        /// <param name="value"></param>
        public void WriteShort(short value)
        {
            if (isChange)
                writer.Write(System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)));
            else
                writer.Write(value);
        }
        /// <summary>
        /// 写入字节
        /// </summary>
        /// <param name="value"></param>
        public void WriteByte(byte value)
        {
            writer.Write(value);
        }
        /// <summary>
        /// 写入布尔型
        /// </summary>
        /// <param name="value"></param>
        public void WriteBool(bool value)
        {
            writer.Write(value);
        }
        /// <summary>
        /// 写入字符串
        /// </summary>
        /// <param name="value"></param>
        public void WriteString(string value)
        {
            // BinaryWriter prefixes the UTF-8 bytes with their length as a 7-bit encoded integer,
            // e.g. "ab" becomes 02 61 62; ReadString expects the same prefix.
            writer.Write(value);
        }

        /// <summary>
        /// 写入字节流
        /// </summary>
        /// <param name="value"></param>
        public void WriteBytes(byte[] value)
        {
            // Raw bytes are written with no length prefix, so the reader must know the count to
            // pass to ReadBytes.
            writer.Write(value);
        }

        /// <summary>
        /// 写入浮点型
        /// </summary>
        /// <param name="value"></param>
        public void WriteDouble(double value)
        {
            writer.Write(value);
        }

        public void WriteFloat(float value)
        {
            writer.Write(value);

        }

        public void WriteLong(long value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// 读取整型
        /// </summary>
        public int ReadInt()
        {
            // Reads four bytes as little-endian, then swaps them back when isChange is set,
            // mirroring WriteInt; with fewer than four bytes left, BinaryReader throws
            // EndOfStreamException.
            int value = reader.ReadInt32();
            if (isChange)
                value = IPAddress.NetworkToHostOrder(value);
            return value;
        }
        /// <summary>
        /// 读取短整型
        /// </summary>
        /// <returns></returns>
        public short ReadShort()
        {
            short value = reader.ReadInt16();
            if (isChange)
                value = IPAddress.NetworkToHostOrder(value);
            return value;
        }
        /// <summary>
        /// 读取字节
        /// </summary>
        public byte ReadByte()
        {
            return reader.ReadByte();
        }
        /// <summary>
        /// 读取布尔
        /// </summary>
        /// <returns></returns>
        public bool ReadBool()
        {
            return reader.ReadBoolean();
        }
        /// <summary>
        /// 读取字符串
        /// </summary>
        /// <returns></returns>
        public string ReadString()
        {
            return reader.ReadString();
        }
        /// <summary>
        /// 读取字节流
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public byte[] ReadBytes(int len)
        {
            // Returns fewer than len bytes when the stream ends first, rather than throwing.
            return reader.ReadBytes(len);
        }
        /// <summary>
        /// 读取浮点型
        /// </summary>
        /// <returns></returns>
        public double ReadDouble()
        {
            return reader.ReadDouble();
        }

        public float ReadFloat()
        {
            return reader.ReadSingle();
        }

        public long ReadLong()
        {
            return reader.ReadInt64();
        }

        public void ResetPosition()
        {
            // This also makes later writes overwrite from the start instead of appending.
            stream.Position = 0;
        }

        /// <summary>
        /// 获取字节数组
        /// </summary>
        /// <returns></returns>
        public byte[] Bytes()
        {
            // GetBuffer returns the whole internal buffer, which can be longer than the data, so
            // only Length bytes are copied; the result is a separate array unaffected by later
            // writes.
            byte[] buff = new byte[stream.Length];
            System.Buffer.BlockCopy(stream.GetBuffer(), 0, buff, 0, (int)stream.Length);
            return buff;
        }
    }
}
