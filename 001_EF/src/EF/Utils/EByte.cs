/*
 * Serializes values into an in-memory byte buffer and reads them back, for building and parsing
 * binary messages. Writers append at the current stream position and return the same instance, so
 * calls can be chained. Readers consume from that same position, so reads must mirror the write
 * order exactly. Shorts and ints go low byte first, floats go high byte first, and strings and
 * arrays carry a length prefix. Package turns the buffer into a DES-encrypted frame with a 2-byte
 * length header, using the static key and IV that DESDecrypt also uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EF.Utils
{
    public class EByte
    {
        public static EByte EByteNew()
        {
            return new EByte();
        }

        public static EByte EByteNew(byte protocol,int capacity=64)
        {
            return new EByte(protocol, capacity);
        }

        public static EByte EByteNew(byte[] data)
        {
            return new EByte(data);
        }

        //密钥
        private static byte[] DES_KEY =
        {
            0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88
        };

        /// <summary>
        /// Used by both DESEncrypt and DESDecrypt together with DES_KEY, so the encrypting and
        /// decrypting sides must hold identical bytes or decryption fails.
        /// </summary>
        private static byte[] DES_IV =
        {
            1, 2, 3, 4, 5, 6, 7, 8
        };


        /// <summary>
        /// The one backing buffer for every reader and writer; its Position is both the write
        /// cursor and the read cursor.
        /// </summary>
        private MemoryStream ms;

        public EByte()
        {
            ms = new MemoryStream();
        }

        /// <summary>
        /// The protocol byte becomes byte 0 of the message, ahead of everything written later;
        /// capacity only presizes the buffer.
        /// </summary>
        public EByte(byte protocol,int capacity=64)
        {
            ms = new MemoryStream(capacity);
            WriteByte(protocol);
        }

        /// <summary>
        /// Parsing entry point: reads start from the first byte of data.
        /// </summary>
        public EByte(byte[] data)
        {
            ms = new MemoryStream(data);
            setPosition(0);
        }

        public EByte WriteByte(byte b)
        {
            ms.WriteByte(b);
            return this;
        }

        public EByte WriteBytes(byte[] data)
        {
            ms.Write(data, 0, data.Length);
            return this;
        }

        public EByte WriteShort(short s)
        {
            // Little-endian: 0x0102 is written as 0x02 then 0x01, which is the order ReadShort
            // expects.
            ms.WriteByte((byte)s);
            ms.WriteByte((byte)(s >> 8));
            return this;
        }

        public EByte WriteInt(int i)
        {
            // Little-endian like WriteShort: 258 (0x00000102) becomes the bytes 02 01 00 00.
            ms.WriteByte((byte)i);
            ms.WriteByte((byte)(i >> 8));
            ms.WriteByte((byte)(i >> 16));
            ms.WriteByte((byte)(i >> 24));
            return this;
        }

        public EByte WriteFloat(float f)
        {
            byte[] bytes = BitConverter.GetBytes(f);
            // Floats are stored big-endian, the reverse of ints: on a little-endian machine the
            // BitConverter bytes are flipped before writing, and ReadFloat flips them back.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            ms.Write(bytes, 0, bytes.Length);
            return this;
        }

        public EByte WriteByteArray(List<byte> bytes)
        {
            // A null list is written as an empty array, so the reader sees a 4-byte count of 0 and
            // nothing after it.
            if (bytes == null)
                bytes = new List<byte>();
            WriteInt(bytes.Count);
            for (int i = 0; i < bytes.Count; i++)
            {
                WriteByte(bytes[i]);
            }
            return this;
        }

        public EByte WriteByteArray(byte[] bytes)
        {
            if (bytes == null)
                bytes = new byte[0];
            WriteInt(bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                WriteByte(bytes[i]);
            }
            return this;
        }

        public EByte WriteByteArray(int[] bytes)
        {
            if (bytes == null)
                bytes = new int[0];
            WriteInt(bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each int keeps only its low byte, e.g. 300 is written as 44; the result reads
                // back with ReadByteArray.
                WriteByte((byte)bytes[i]);
            }
            return this;
        }

        public EByte WriteIntArray(List<int> ints)
        {
            if (ints == null)
                ints = new List<int>();
            // A 4-byte count followed by 4 bytes per element, so it reads back as ReadInt for the
            // count and then that many ReadInt calls.
            WriteInt(ints.Count);
            for (int i = 0; i < ints.Count; i++)
            {
                WriteInt(ints[i]);
            }
            return this;
        }

        public EByte WriteIntArray(int[] ints)
        {
            if (ints == null)
                ints = new int[0];
            WriteInt(ints.Length);
            for (int i = 0; i < ints.Length; i++)
            {
                WriteInt(ints[i]);
            }
            return this;
        }


        public EByte WriteString(string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            // The prefix is the UTF-8 byte count, not the character count, e.g. "é" takes 2 bytes
            // and writes a prefix of 2.
            WriteShort((short)bytes.Length);
            WriteBytes(bytes);
            return this;
        }

        public void setPosition(int position)
        {
            ms.Position = position;
        }

        public int getPosition()
        {
            return (int)ms.Position;
        }

        public bool isEnd()
        {
            // True once the position reaches the stream length, which is how a parser detects that
            // it has consumed the whole message.
            return ms.Position >= ms.Length;
        }

        public byte ReadByte()
        {
            // Stream.ReadByte returns -1 past the end, and the cast turns that into 255, so
            // reading beyond the data does not throw.
            return (byte)ms.ReadByte();
        }

        public short ReadShort()
        {
            // The first byte is the low half and the second is shifted into the high half; e.g.
            // bytes 02 01 give 0x0102 = 258.
            return (short)(ms.ReadByte() & 0xff | ms.ReadByte() << 8);
        }

        public int ReadInt()
        {
            // The fourth byte lands in the top 8 bits, so its high bit sets the sign of the
            // result.
            return (ms.ReadByte() & 0xff) | (ms.ReadByte() & 0xff) << 8 | (ms.ReadByte() & 0xff) << 16 | (ms.ReadByte() & 0xff) << 24;
        }

        public float ReadFloat()
        {
            byte[] bytes =
            {
                (byte)ms.ReadByte(),
                (byte)ms.ReadByte(),
                (byte)ms.ReadByte(),
                (byte)ms.ReadByte()
            };
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToSingle(bytes, 0);

        }

        public string ReadString()
        {
            // The length comes from the 2-byte prefix written by WriteString, and the following
            // bytes are decoded as UTF-8.
            byte[] bytes = new byte[ReadShort()];
            ms.Read(bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }

        public byte[] ReadByteArray()
        {
            // Uses the 4-byte count written by the WriteByteArray overloads.
            byte[] buffer = new byte[ReadInt()];
            ms.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        public byte[] Bytes()
        {
            // Returns a copy of everything written, regardless of the current position.
            return ms.ToArray();
        }

        public byte[] Package()
        {
            // Encrypts the whole current content, then rewinds and writes the 2-byte ciphertext
            // length and the ciphertext over it. With the default padding the ciphertext is longer
            // than the plaintext, so the new bytes cover every old byte and ToArray returns only
            // the frame. Afterwards the buffer holds the frame, not the plain message.
            byte[] bytes = DESEncrypt(ms.ToArray());
            ms.Position = 0;
            WriteShort((short)bytes.Length);
            WriteBytes(bytes);
            return ms.ToArray();
        }

        public override string ToString()
        {
            // Saves and restores Position so that printing a buffer mid-parse does not disturb
            // later reads; bytes 1, 2, 255 print as "1,2,255".
            int temp = (int)ms.Position;
            ms.Position = 0;
            string s = "";
            for (int i = 0; i < ms.Length; i++)
            {
                s += ReadByte();
                if (i + 1 < ms.Length)
                    s += ",";
            }
            ms.Position = temp;
            return s;
        }

        public static byte[] DESEncrypt(byte[] src)
        {
            var DES = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                // In write mode, plaintext is pushed through the encryptor into ms, and
                // FlushFinalBlock emits the last padded block. ms.ToArray still works after the
                // CryptoStream has closed ms.
                using (CryptoStream cs = new CryptoStream(ms, DES.CreateEncryptor(DES_KEY, DES_IV), CryptoStreamMode.Write))
                {
                    cs.Write(src, 0, src.Length);
                    cs.FlushFinalBlock();
                }
                return ms.ToArray();
            }
        }

        public static byte[] DESDecrypt(byte[] src)
        {
            var DES = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                // This is the same pipeline as DESEncrypt but with the decryptor, so it undoes
                // DESEncrypt only when given the bare ciphertext, without Package's 2-byte length
                // header.
                using (CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(DES_KEY, DES_IV), CryptoStreamMode.Write))
                {
                    cs.Write(src, 0, src.Length);
                    cs.FlushFinalBlock();
                }
                return ms.ToArray();
            }
        }

        public void Free()
        {
            // After Close, further reads or writes on this instance throw.
            ms.Close();
        }
    }
}
