/*
 * Reads a list of strings when the first byte is 1: an int32 count, then for each entry an int16
 * that is skipped and a length-prefixed string read through ReadStringXor with key 128; any other
 * first byte leaves Speeches null.
 */
using System.IO;
using System.Text;


namespace ZaldeRix
{
    public class SpeechReader
    {
        public string[] Speeches;
        public SpeechReader(Stream input, Encoding encoding)
        {
            BinaryReaderEX SpeStream = new BinaryReaderEX(input, encoding);
            SpeStream.BaseStream.Seek(0, SeekOrigin.Begin);

            if (SpeStream.ReadByte() == 1)
            {
                Speeches = new string[SpeStream.ReadInt32()];
                for (int i = 0; i < Speeches.Length; i++)
                {
                    SpeStream.ReadInt16();
                    Speeches[i] = SpeStream.ReadStringXor(SpeStream.ReadInt32(), 128);
                }
            }
        }
    }
}
