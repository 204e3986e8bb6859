/*
 * Checks SpeechReader on a stream with a version byte, a string count, and for each string a
 * short, an int length and bytes XORed with 128. Only version 1 yields Speeches; version 2 gives
 * null.
 */
using System.IO;
using System.Text;
using NUnit.Framework;

namespace ZaldeRix
{
    [TestFixture]
    public class SpeechReaderTests
    {
        [Test]
        public void FormatOneGivesTheUnmaskedStringsInOrder()
        {
            MemoryStream speech = DatabaseReaderTests.Data(w =>
            {
                w.Write((byte)1); w.Write(2);
                foreach (string line in new[] { "hello", "bye" })
                {
                    w.Write((short)0); w.Write(line.Length);
                    foreach (char c in line)
                        w.Write((byte)(c ^ 128));
                }
            });

            Assert.AreEqual(new[] { "hello", "bye" }, new SpeechReader(speech, Encoding.ASCII).Speeches);
        }

        [Test]
        public void AnotherFormatIsNotRead()
        {
            // Version byte 2, followed by a count of one.
            MemoryStream speech = new MemoryStream(new byte[] { 2, 1, 0, 0, 0 });

            Assert.IsNull(new SpeechReader(speech, Encoding.ASCII).Speeches);
        }
    }
}
