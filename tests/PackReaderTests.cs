/*
 * Builds a small packed archive in memory and checks PackReader against it: the magic and header,
 * a tree of directories and files, inflating one entry, and extracting every entry into a folder.
 * Name and Entry write the same masked-name and compressed-entry layout for each record. Archive
 * lays out the header and two directories with two entries each.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace ZaldeRix
{
    [TestFixture]
    public class PackReaderTests
    {
        /// <summary>
        /// Every name in the archive is XORed with this byte, which the header also stores after
        /// the magic.
        /// </summary>
        const byte Xor = 0x21;

        static void Name(BinaryWriter w, string name)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(name);
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= Xor;
            // A name is its byte length as an int, followed by the masked bytes.
            w.Write(bytes.Length);
            w.Write(bytes);
        }

        static void Entry(BinaryWriter w, string name, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            MemoryStream compressed = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Compress))
                deflate.Write(data, 0, data.Length);
            byte[] deflated = compressed.ToArray();
            Name(w, name);
            // Entry header: the masked name, the uncompressed length, the stored length counting
            // the two zlib header bytes written next, and a zero int.
            w.Write(data.Length); w.Write(deflated.Length + 2); w.Write(0);
            w.Write(new byte[] { 0x78, 0x9C });
            w.Write(deflated);
        }

        /// <summary>
        /// data\maps holds map1.txt and map2.txt; data\sound holds an entry that leaves the folder,
        /// then a.wav.
        /// </summary>
        static PackReader Archive()
        {
            return new PackReader(DatabaseReaderTests.Data(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("D2PACKFILE")); w.Write(1); w.Write(Xor);
                // The root path, then 2 and 4. PackCount is asserted to be 4, the number of
                // entries, and the tree root shows only the last part of the path, "data".
                Name(w, "C:\\game\\data"); w.Write(2); w.Write(4);
                // Each directory is written as a short name, a zero int, its path, another zero
                // int and its entry count.
                Name(w, "maps"); w.Write(0); Name(w, "data\\maps"); w.Write(0); w.Write(2);
                Entry(w, "map1.txt", "first map");
                Entry(w, "map2.txt", "second map");
                Name(w, "sound"); w.Write(0); Name(w, "data\\sound"); w.Write(0); w.Write(2);
                Entry(w, "..\\..\\outside.txt", "outside");
                Entry(w, "a.wav", "RIFF");
            }));
        }

        [Test]
        public void TreeListsDirectoriesAndFilesAndReadFileInflatesOne()
        {
            PackReader pack = Archive();

            Assert.IsTrue(pack.Check);
            // Image index 2 marks the root, 1 a directory and 0 a file; each file node's Tag is
            // the long that ReadFile takes.
            Assert.AreEqual(new object[] { "data", 2 }, new object[] { pack.Tree.Text, pack.Tree.ImageIndex });
            TreeNode maps = pack.Tree.Nodes[0], sound = pack.Tree.Nodes[1];
            Assert.AreEqual(new object[] { "maps", 1, 2, "sound", 1, 2 }, new object[] { maps.Text, maps.ImageIndex, maps.Nodes.Count, sound.Text, sound.ImageIndex, sound.Nodes.Count });
            Assert.AreEqual(new object[] { "map2.txt", 0, "a.wav" }, new object[] { maps.Nodes[1].Text, maps.Nodes[1].ImageIndex, sound.Nodes[1].Text });
            Assert.AreEqual(4, pack.PackCount);

            Assert.AreEqual("second map", Encoding.ASCII.GetString(pack.ReadFile((long)maps.Nodes[1].Tag).ToArray()));
            Assert.AreEqual("RIFF", Encoding.ASCII.GetString(pack.ReadFile((long)sound.Nodes[1].Tag).ToArray()));
        }

        [Test]
        public void ExtractAllWritesEveryFileInsideTheFolderOnly()
        {
            string top = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string folder = Path.Combine(top, "out");
            try
            {
                // ExtractAll creates the target folder itself, since out does not exist before the
                // call.
                Archive().ExtractAll(folder);

                string maps = Path.Combine(folder, "maps"), sound = Path.Combine(folder, "sound");
                Assert.AreEqual("first map", File.ReadAllText(Path.Combine(maps, "map1.txt")));
                Assert.AreEqual("second map", File.ReadAllText(Path.Combine(maps, "map2.txt")));
                // The entry named ..\..\outside.txt is written neither in sound nor above the
                // target folder.
                Assert.AreEqual(new[] { Path.Combine(sound, "a.wav") }, Directory.GetFiles(sound));
                Assert.AreEqual("RIFF", File.ReadAllText(Path.Combine(sound, "a.wav")));
                Assert.IsFalse(File.Exists(Path.Combine(top, "outside.txt")));
            }
            finally
            {
                if (Directory.Exists(top))
                    Directory.Delete(top, true);
            }
        }

        [Test]
        public void StreamWithoutTheMagicIsNotAnArchive()
        {
            PackReader pack = new PackReader(new MemoryStream(Encoding.ASCII.GetBytes("NOTAPACKFILE....")));

            Assert.IsFalse(pack.Check);
            Assert.IsNull(pack.Tree);
        }
    }
}
