using System;
using System.Text;
using System.IO;

namespace ZaldeRix
{
    /// <summary>
    /// Easy Reading Text and Bits!!
    /// </summary>
    public class BinaryReaderEX : BinaryReader 
    {
        /// <summary>
        /// Codec of Text
        /// </summary>
        public Encoding Codec;

        /// <summary>
        /// Constractor
        /// </summary>
        /// <param name="input"></param>
        public BinaryReaderEX(Stream input, Encoding encoding) : base(input, encoding)
        {
            // The encoding is kept in a field of its own so that the text methods can decode with
            // the same codec that was passed to the base reader.
            this.Codec = encoding;
        }

        /// <summary>
        /// read text from bit data
        /// </summary>
        /// <param name="count">leng of the text</param>
        /// <returns>Returns a string</returns>
        public string ReadStringEX(int count)
        {
            // ReadBytes returns fewer bytes than requested at the end of the stream. Whatever was
            // read is decoded.
            return this.Codec.GetString(this.ReadBytes(count));
        }

        /// <summary>
        /// read ,chop out text(for special luck)
        /// </summary>
        /// <param name="count">Length of the text</param>
        /// <returns>Returns a string</returns>
        public string ReadStringChopAtNull(int count)
        {
            byte[] str = this.ReadBytes(count);
            // Text stops at the first zero byte. The bytes after it are still consumed, so the
            // stream advances by the full count.
            int end = Array.IndexOf(str, (byte)0x00);
            if (end < 0)
            {
                end = str.Length;
            }
            return this.Codec.GetString(str, 0, end);
        }

        /// <summary>
        /// read the string xored value. special tastes.
        /// </summary>
        /// <param name="count"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ReadStringXor(int count, byte value)
        {
            byte[] str = this.ReadBytes(count);

            for (int i = 0; i < str.Length; i++)
            {
                // Each byte is XORed with the same value before decoding. XOR with 0 leaves the
                // bytes unchanged.
                str[i] ^= value;
            }

            return this.Codec.GetString(str);
        }

        /// <summary>
        /// read the bit flags
        /// </summary>
        /// <returns></returns>
        public bool[] ReadBitFlags8()
        {
            bool[] ret = new bool[8];
            // The value is widened to UInt64 so that the same mask, 1UL << i, works for every
            // width. Element i is bit i, least significant first. 0x05 gives true, false, true,
            // then false.
            UInt64 value = this.ReadByte();

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (value & (1UL << i)) != 0x00;
            }

            return ret;
        }

        /// <summary>
        /// not 8bit but 16bit:)
        /// </summary>
        /// <returns></returns>
        public bool[] ReadBitFlags16()
        {
            bool[] ret = new bool[16];
            // The value is read little-endian, so entry 8 is bit 0 of the second byte.
            UInt64 value = this.ReadUInt16();

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (value & (1UL << i)) != 0x00;
            }

            return ret;
        }
        /// <summary>
        /// maybe the bit flags from data
        /// </summary>
        /// <returns></returns>
        public bool[] ReadBitFlags32()
        {
            bool[] ret = new bool[32];
            UInt64 value = this.ReadUInt32();

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (value & (1UL << i)) != 0x00;
            }

            return ret;
        }
        
        

    }
}
