/*
 * Parses a pack archive. It has a header with an XOR key, a root path and directory and file
 * counts, then, for each directory, a list of file entries, each holding a name, an inflated size,
 * a deflated size and compressed bytes. The constructor walks every entry once to build a TreeNode
 * hierarchy whose Tag values hold stream offsets, without inflating anything. ReadFile later seeks
 * to a file node's offset and inflates that one entry into memory, while ExtractAll reparses from
 * the start and writes every entry under a target directory. Each operation shows a ProgressForm
 * that tracks stream position against stream length.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO.Compression;


namespace ZaldeRix
{
    public class PackReader
    {
        /* Public Fields
         */
        public BinaryReaderEX PackStream;
        /// <summary>
        /// True only when the first ten characters match the expected header text; otherwise Tree
        /// stays null and the counts stay zero.
        /// </summary>
        public bool Check;
        public byte XorValue;
        public string PackDirectoryPath;
        public string PackDirectoryName;
        public int PackDirectoryDir;
        public int PackDirectoryFile;
        public int PackCount;
        public TreeNode Tree;

        /* Component Initialization
         */
        public PackReader(Stream input)
        {
            ProgressForm Progress = new ProgressForm();
            Progress.Text = "Analyzing... 0%";
            Progress.Show();
            Progress.Progress.Value = 0;
            // Progress is measured in bytes, so the bar's maximum is the stream length and its
            // value is the current position.
            Progress.Progress.Maximum = (int)input.Length;
            PackStream = new BinaryReaderEX(input, Encoding.Default);
            PackStream.BaseStream.Seek(0, SeekOrigin.Begin);
            
            if (Check = PackStream.ReadStringEX(10) == "D2PACKFILE")
            {
                // A header field that is skipped; the key read next is passed to every later
                // ReadStringXor call.
                PackStream.ReadInt32();
                XorValue = PackStream.ReadByte();
                PackDirectoryName = Path.GetFileName(PackDirectoryPath = PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue));
                PackDirectoryDir = PackStream.ReadInt32();
                PackDirectoryFile = PackStream.ReadInt32();

                TreeNode[] All = new TreeNode[PackDirectoryDir];
                for (int dir = 0; dir < PackDirectoryDir; dir++)
                {
                    // For each directory, a string and a uint32 are skipped before its name; the
                    // node's Tag is the offset of that name's length prefix.
                    PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue);
                    PackStream.ReadUInt32();
                    long offset = PackStream.BaseStream.Position;
                    string name = Path.GetFileName(PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue));
                    PackStream.ReadInt32();
                    int count = PackStream.ReadInt32();
                    TreeNode[] detail = new TreeNode[count];
                    for (int file = 0; file < count; file++)
                    {
                        // A file node's Tag is the offset of its entry's name length prefix, which
                        // is exactly where ReadFile starts reading.
                        long fileoffset = PackStream.BaseStream.Position;
                        detail[file] = new TreeNode(PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue));
                        detail[file].Tag = fileoffset;
                        detail[file].SelectedImageIndex = detail[file].ImageIndex = 0;
                        // This skips the inflated size, reads the deflated size and jumps over one
                        // more 4-byte field plus that many bytes. With a deflated size of 100,
                        // that is 104 bytes, the same span ReadFile consumes as 4 + 2 + 98.
                        PackStream.BaseStream.Seek(4, SeekOrigin.Current);
                        PackStream.BaseStream.Seek(4 + PackStream.ReadInt32(), SeekOrigin.Current);
                        // Percent is position times 100 divided by length, so position 512 of 2048
                        // shows 25%.
                        Progress.Text = "Analyzing... " + (PackStream.BaseStream.Position * 100 / PackStream.BaseStream.Length).ToString() + "%";
                        Progress.Progress.Value = (int)PackStream.BaseStream.Position;
                        PackCount++;
                    }
                    All[dir] = new TreeNode(name, detail);
                    All[dir].Tag = offset;
                    All[dir].SelectedImageIndex = All[dir].ImageIndex = 1;
                }
                Tree = new TreeNode(PackDirectoryName, All);
                // Image index 0 marks files, 1 marks directories and 2 marks the root.
                Tree.SelectedImageIndex = Tree.ImageIndex = 2;
                Tree.Expand();
            }
            Progress.Close();
            Progress.Dispose();
        }
        public MemoryStream ReadFile(long offset)
        {
            ProgressForm Progress = new ProgressForm();
            Progress.Show();
            // The window is closed and disposed whether the file inflates or throws.
            try
            {
                Progress.Progress.Value = 0;
                PackStream.BaseStream.Seek(offset, SeekOrigin.Begin);
                Progress.Text = PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue) + " - decompressing...";
                long infl = PackStream.ReadUInt32();
                Progress.Progress.Maximum = (int)infl;
                long defl = PackStream.ReadUInt32();
                PackStream.ReadUInt32();
                // The first two of the deflated bytes are skipped, and only the remaining defl - 2
                // bytes go to DeflateStream.
                PackStream.ReadBytes(2);
                MemoryStream Data = new MemoryStream((int)infl);
                DeflateStream PackChunk = new DeflateStream(new MemoryStream(PackStream.ReadBytes((int)defl - 2)), CompressionMode.Decompress);
                // Exactly infl bytes are copied one at a time. The bar moves only when index is a
                // multiple of 512, at 0, 512, 1024 and so on, and is set to index + 1.
                for (long index = 0; index < infl; index++)
                {
                    Data.WriteByte((byte)PackChunk.ReadByte());
                    if (index % 512 == 0)
                        Progress.Progress.Value = (int)index + 1;
                }
                PackChunk.Close();
                PackChunk.Dispose();
                Progress.Progress.Value = (int)infl;
                // The stream is returned positioned after its last written byte.
                return Data;
            }
            finally
            {
                Progress.Close();
                Progress.Dispose();
            }
        }
        public void ExtractAll(string ExtractDirectory)
        {
            // The archive is reparsed from offset 0 and read in stream order instead of through
            // Tree offsets; the trailing separator lets names be appended directly.
            ExtractDirectory += Path.DirectorySeparatorChar;
            ProgressForm Progress = new ProgressForm();
            Progress.Text = "Extracting...";
            Progress.Show();
            // The window is closed and disposed whether the archive extracts or throws.
            try
            {
                Progress.Progress.Value = 0;
                Progress.Progress.Maximum = (int)PackStream.BaseStream.Length;

                PackStream.BaseStream.Seek(0, SeekOrigin.Begin);
                if (PackStream.ReadStringEX(10) == "D2PACKFILE")
                {
                    PackStream.ReadInt32();
                    XorValue = PackStream.ReadByte();
                    PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue);
                    PackDirectoryDir = PackStream.ReadInt32();
                    PackDirectoryFile = PackStream.ReadInt32();

                    for (int dir = 0; dir < PackDirectoryDir; dir++)
                    {
                        PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue);
                        PackStream.ReadUInt32();
                        // Path.GetFileName keeps only the last part of the directory name, so each
                        // directory is created directly under the target.
                        string dirName = Path.GetFileName(PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue));
                        Progress.Text = "Extracting... " + dirName;
                        string fileDir = ExtractDirectory + dirName + Path.DirectorySeparatorChar;
                        Directory.CreateDirectory(fileDir);
                        PackStream.ReadInt32();
                        int count = PackStream.ReadInt32();
                        for (int file = 0; file < count; file++)
                        {
                            string fileName = fileDir + PackStream.ReadStringXor(PackStream.ReadInt32(), XorValue);
                            long infl = PackStream.ReadUInt32();
                            long defl = PackStream.ReadUInt32();
                            PackStream.ReadUInt32();
                            PackStream.ReadBytes(2);
                            // The compressed bytes are read before the path check, so a skipped
                            // entry still leaves the stream at the next entry.
                            byte[] compressed = PackStream.ReadBytes((int)defl - 2);

                            // Entries whose name resolves outside the target directory, for
                            // example through .. segments, only advance the bar.
                            if (!IsInsideDirectory(ExtractDirectory, fileName))
                            {
                                Progress.Progress.Value = (int)PackStream.BaseStream.Position;
                                continue;
                            }

                            // File.Create's second argument is the buffer size, here the inflated
                            // size.
                            BinaryWriter Data = new BinaryWriter(File.Create(fileName, (int)infl));
                            DeflateStream PackChunk = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress);
                            // Both are closed when corrupt deflate data makes ReadByte throw, too.
                            try
                            {
                                for (long index = 0; index < infl; index++)
                                    Data.Write((byte)PackChunk.ReadByte());
                            }
                            finally
                            {
                                PackChunk.Close();
                                PackChunk.Dispose();
                                Data.Close();
                            }
                            Progress.Progress.Value = (int)PackStream.BaseStream.Position;
                        }
                    }
                }
            }
            finally
            {
                Progress.Close();
                Progress.Dispose();
            }
        }
        private static bool IsInsideDirectory(string directory, string path)
        {
            // Both paths are resolved to full form and the root gets a trailing separator, so a
            // root of C:\out does not accept C:\outside\a; the comparison ignores case.
            string root = Path.GetFullPath(directory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
