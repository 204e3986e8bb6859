/*
 * Parses a binary table file into a DataTable while showing a progress window. The constructor
 * opens the window, wraps the stream in a BinaryReaderEX, rewinds to offset zero and calls
 * ReadTable, which calls itself for embedded tables; every level shares the one reader and the one
 * progress window. A table starts with two little-endian Int32 values, the column count and then
 * the row count. Each column then gives a type byte, any sub-type bytes, and all of its row values
 * back to back. On an unknown type code the parser shows an error box, closes the reader and
 * returns the columns read so far.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace ZaldeRix
{
    /// <summary>
    /// Read binary table data
    /// </summary>
    public class DatabaseReader
    {
        /// <summary>
        /// Progress window for the whole parse; ReadTable at every nesting level updates its bar
        /// and title, so it must exist before ReadTable first runs.
        /// </summary>
        private ProgressForm Analyze;//進捗ウィンドウ呼び出し

        /// <summary>
        /// Reader shared by every ReadTable call, nested ones included: each call carries on from
        /// where the previous one stopped, and an unknown type code closes it.
        /// </summary>
        public BinaryReaderEX DbStream;//The variable for having the Stream

        /// <summary>
        /// Result of the parse, set once by the constructor; after an unknown type code it holds
        /// the partly read table.
        /// </summary>
        public DataTable Table;//get

        /// <summary>
        /// Constractor–Read the table data,and so on.
        /// </summary>
        /// <param name="input">The data file</param>
        /// <param name="encoding">Encoding of text</param>
        public DatabaseReader(Stream input, Encoding encoding)
        {

            // The title starts at 0% and ReadTable rewrites it after each column it finishes.
            this.Analyze = new ProgressForm();
            this.Analyze.Text ="Analyzing... 0%";
            this.Analyze.Show();

            // The window is closed and disposed whether the constructor returns or throws.
            try
            {
                // Starts the bar empty, since the designer leaves it at 100.
                this.Analyze.Progress.Value = 0;
                // The bar counts bytes: Maximum is the stream length, so Value can later take the
                // read position directly. The checked cast throws OverflowException for streams
                // longer than int.MaxValue bytes, before any parsing.
                this.Analyze.Progress.Maximum = checked((int)input.Length);
            
                // The encoding is kept as the reader's Codec, which decodes the fixed-length
                // string columns.
                this.DbStream = new BinaryReaderEX(input, encoding);

                // Parsing always starts at byte zero, whatever position the caller left the stream
                // at; the stream must support seeking and Length.
                this.DbStream.BaseStream.Seek(0, SeekOrigin.Begin); 

                // The whole file is parsed inside the constructor.
                this.Table = ReadTable();
            }
            finally
            {
                this.Analyze.Close();
                this.Analyze.Dispose();
            }
        }

        /// <summary>
        /// read the tables of Database
        /// </summary>
        /// <returns></returns>
        private DataTable ReadTable()
        {
            // Each embedded-table column calls this method once per row, so nesting deepens the
            // call stack; this throws InsufficientExecutionStackException for very deep nesting
            // rather than letting the stack overflow.
            RuntimeHelpers.EnsureSufficientExecutionStack();

            // Header of every table, nested ones too: eight bytes, the column count and then the
            // row count.
            int c = this.DbStream.ReadInt32();//columns
            int r = this.DbStream.ReadInt32();//rows;

            // Bytes still unread after the header.
            long remaining = this.DbStream.BaseStream.Length - this.DbStream.BaseStream.Position;
            // A row count larger than the bytes left is rejected before any row is created. For
            // example, a 100-byte file has 92 bytes left after the header, so r = 93 throws while
            // r = 92 passes.
            if (r > remaining)
            {
                // Position minus 4 is the offset of the row-count field just read, printed as
                // eight hex digits.
                throw new InvalidDataException("Row count " + r.ToString() + " exceeds the remaining data on " + (this.DbStream.BaseStream.Position - 4).ToString("X8"));
            }

            DataTable dt;//For creation of table

            // Only tables with at least one row carry column descriptors; a zero or negative row
            // count goes to the else branch, which reads nothing more.
            if (r > 0)
            {
                // The table is named after its row count, for example "12".
                dt = new DataTable(r.ToString());

                for (int a = 0; a < r; a++)
                {
                    // All rows exist before any cell is filled, because the file stores every
                    // value of column 0, then every value of column 1, and so on, so cells are
                    // written column by column.
                    dt.Rows.Add();//Create rows;
                }

                //加工する
                for (int l = 0; l < c; l++)
                {
                    // Type code of column l; each case below reads this code, any sub-type bytes,
                    // and then exactly r values.
                    byte columnType = this.DbStream.ReadByte();

                    switch (columnType)
                    {
                        #region numerics
                        case 0x00:
                            // Element type, shared with cases 0x07 and 0x0a: 0x00 byte, 0x01
                            // sbyte, 0x02 ushort, 0x03 short, 0x04 uint, 0x05 int, read
                            // little-endian by BinaryReader.
                            byte innerType = this.DbStream.ReadByte();

                            switch (innerType)
                            {
                                case 0x00://byte
                                    dt.Columns.Add(null, typeof(byte));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadByte();
                                    }
                                    break;

                                case 0x01://sbyte
                                    dt.Columns.Add(null, typeof(sbyte));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadSByte();
                                    }
                                    break;

                                case 0x02://ushort
                                    dt.Columns.Add(null, typeof(ushort));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadUInt16();
                                    }
                                    break;

                                case 0x03://short
                                    dt.Columns.Add(null, typeof(short));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadInt16();
                                    }
                                    break;

                                case 0x04://uint
                                    dt.Columns.Add(null, typeof(uint));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadUInt32();
                                    }
                                    break;

                                case 0x05://int
                                    dt.Columns.Add(null, typeof(int));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadInt32();
                                    }
                                    break;

                                default:
                                    // The offset shown is Position minus 2, the first of the two
                                    // type bytes. The reader is closed and the caller gets the
                                    // columns completed before this one.
                                    MessageBox.Show(columnType.ToString("X2") + "-" + innerType.ToString("X2") + " on " + (this.DbStream.BaseStream.Position - 2).ToString("X8"), "UnknownColumnType", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    this.DbStream.Close();
                                    return dt;
                            }
                            break;
                        #endregion

                        #region text
                        case 0x01://Yes its a string :)
                            // One length applies to every cell of the column, so each row takes
                            // exactly stringLength bytes.
                            ushort stringLength = this.DbStream.ReadUInt16();

                            dt.Columns.Add(null, typeof(string));
                            for (int m = 0; m < r; m++)
                            {
                                // Text stops at the first zero byte of the field. For example, a
                                // length of 8 with bytes 'A', 'B' and six zeros gives "AB"; a
                                // field with no zero byte is decoded whole, and a length of 0
                                // gives empty strings.
                                dt.Rows[m][l] = this.DbStream.ReadStringChopAtNull(stringLength);
                            }
                            break;
                        #endregion

                        #region byte
                        case 0x02://One Byte not string:)
                            // A one-byte column with no sub-type byte, stored the same way as
                            // numeric sub-type 0x00.
                            dt.Columns.Add(null, typeof(byte));
                            for (int m = 0; m < r; m++)
                            {
                                dt.Rows[m][l] = this.DbStream.ReadByte();
                            }
                            break;
                        #endregion

                        #region Table
                        case 0x03://Embedded Table
                            // Each cell holds a complete nested table with its own eight-byte
                            // header, read in place from the stream.
                            dt.Columns.Add(null, typeof(DataTable));

                            for (int m = 0; m < r; m++)
                            {
                                // The recursive call moves the shared reader past the nested table
                                // and updates the progress window as it goes.
                                dt.Rows[m][l] = this.ReadTable();
                                // A nested table that met an unknown type closed the stream, so this
                                // table stops there too.
                                if (this.DbStream.BaseStream == null) return dt;
                            }
                            break;
                        #endregion

                        #region BitFlags
                        case 0x04://Embedded Bit Flags
                            // Width in bytes of each row's flag field: 1, 2 or 4.
                            byte byteWidth = this.DbStream.ReadByte();

                            dt.Columns.Add(null, typeof(bool[]));

                            switch (byteWidth)//width in bytes
                            {
                                case 0x01://8bit
                                    for (int m = 0; m < r; m++)
                                    {
                                        // Bit i becomes index i, lowest bit first; for example, a
                                        // 16-bit field holding 0x0005 yields true at indexes 0 and
                                        // 2 only.
                                        dt.Rows[m][l] = this.DbStream.ReadBitFlags8();
                                    }
                                    break;

                                case 0x02://16bit
                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadBitFlags16();
                                    }
                                    break;

                                case 0x04://32bit
                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = this.DbStream.ReadBitFlags32();
                                    }
                                    break;

                                default:
                                    // The column was added before the width was checked, so it is
                                    // removed again and the returned table holds only fully read
                                    // columns.
                                    MessageBox.Show(columnType.ToString("X2") + "-" + byteWidth.ToString("X2") + " on " + (this.DbStream.BaseStream.Position - 2).ToString("X8"), "UnknownColumnType", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    this.DbStream.Close();
                                    dt.Columns.RemoveAt(l);
                                    return dt;
                            }
                            break;
                        #endregion
                        #region uint
                        case 0x05://UintCount
                            // One UInt32 per row, four bytes each.
                            dt.Columns.Add(null, typeof(uint));

                            for (int m = 0; m < r; m++)
                            {
                                dt.Rows[m][l] = this.DbStream.ReadUInt32();
                            }
                            break;
                        #endregion

                        #region uint[]
                        case 0x06://ArrayList of uint
                            // The column is typed uint[] whatever the sub-type; the narrower
                            // values read below are widened into uint elements.
                            dt.Columns.Add(null, typeof(uint[]));

                            byte innerArrayType = this.DbStream.ReadByte();

                            // Sub-type 0x00 takes a further width byte, 0x02 gives one ushort per
                            // row, and 0x04 gives two single bytes per row.
                            switch (innerArrayType)
                            {
                                case 0x00://ZERO
                                    byte innerArrayWidth = this.DbStream.ReadByte();

                                    // Width 0x00 reads one ushort (2 bytes), 0x01 two ushorts (4
                                    // bytes), and 0x03 two ushorts and a byte (5 bytes) per row.
                                    switch (innerArrayWidth)
                                    {
                                        case 0x00://two bytes
                                            for (int m = 0; m < r; m++)
                                            {
                                                dt.Rows[m][l] = new uint[] { this.DbStream.ReadUInt16() };
                                            }
                                            break;

                                        case 0x01://four bytes
                                            for (int m = 0; m < r; m++)
                                            {
                                                dt.Rows[m][l] = new uint[] { this.DbStream.ReadUInt16(), this.DbStream.ReadUInt16() };
                                            }
                                            break;

                                        case 0x03://five bytes
                                            for (int m = 0; m < r; m++)
                                            {
                                                dt.Rows[m][l] = new uint[] { this.DbStream.ReadUInt16(), this.DbStream.ReadUInt16(), this.DbStream.ReadByte() };
                                            }
                                            break;

                                        default:
                                            // Three type bytes were read, so Position minus 3
                                            // points back at the column's type byte.
                                            MessageBox.Show(columnType.ToString("X2") + "-" + innerArrayType.ToString("X2") + "-" + innerArrayWidth.ToString("X2") + " on " + (this.DbStream.BaseStream.Position - 3).ToString("X8"), "UnknownColumnType", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            this.DbStream.Close();
                                            dt.Columns.RemoveAt(l);
                                            return dt;
                                    }
                                    break;

                                case 0x02://one ushort
                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new uint[] { this.DbStream.ReadUInt16() };
                                    }
                                    break;

                                case 0x04://two bytes
                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new uint[] { this.DbStream.ReadByte(), this.DbStream.ReadByte() };
                                    }
                                    break;

                                default:
                                    MessageBox.Show(columnType.ToString("X2") + "-" + innerArrayType.ToString("X2") + " on " + (this.DbStream.BaseStream.Position - 2).ToString("X8"), "UnknownColumnType", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    this.DbStream.Close();
                                    dt.Columns.RemoveAt(l);
                                    return dt;
                            }
                            break;
                        #endregion

                        #region array
                        case 0x07://ArrayList of number
                            // Every row holds exactly two elements of the chosen type; for
                            // example, sub-type 0x02 reads four bytes per row and 0x05 reads
                            // eight.
                            innerType = this.DbStream.ReadByte();

                            switch (innerType)//type of the elements (two of them)
                            {
                                case 0x00://byte
                                    dt.Columns.Add(null, typeof(byte[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new byte[] { this.DbStream.ReadByte(), this.DbStream.ReadByte() };
                                    }
                                    break;

                                case 0x01://sbyte
                                    dt.Columns.Add(null, typeof(sbyte[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new sbyte[] { this.DbStream.ReadSByte(), this.DbStream.ReadSByte() };
                                    }
                                    break;

                                case 0x02://ushort
                                    dt.Columns.Add(null, typeof(ushort[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new ushort[] { this.DbStream.ReadUInt16(), this.DbStream.ReadUInt16() };
                                    }
                                    break;

                                case 0x03://short
                                    dt.Columns.Add(null, typeof(short[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new short[] { this.DbStream.ReadInt16(), this.DbStream.ReadInt16() };
                                    }
                                    break;

                                case 0x04://uint
                                    dt.Columns.Add(null, typeof(uint[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new uint[] { this.DbStream.ReadUInt32(), this.DbStream.ReadUInt32() };
                                    }
                                    break;

                                case 0x05://int
                                    dt.Columns.Add(null, typeof(int[]));
                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new int[] { this.DbStream.ReadInt32(), this.DbStream.ReadInt32() };
                                    }
                                    break;


                                default:
                                    MessageBox.Show(columnType.ToString("X2") + "-" + innerType.ToString("X2") + " on " + (this.DbStream.BaseStream.Position - 2).ToString("X8"), "UnknownColumnType", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    this.DbStream.Close();
                                    return dt;
                            }
                            break;
                        #endregion

                        #region char-sharp 8bit color
                        case 0x09:
                            // Each row is three bytes in blue, green, red order.
                            dt.Columns.Add(null, typeof(Color));

                            for (int m = 0; m < r; m++)
                            {
                                byte[] buffer = this.DbStream.ReadBytes(3);
                                // buffer[2] is red and buffer[0] is blue, with alpha 255; bytes
                                // 0x10 0x20 0x30 give R 0x30, G 0x20, B 0x10. If fewer than three
                                // bytes remain, ReadBytes returns a shorter array and the indexing
                                // throws.
                                dt.Rows[m][l] = Color.FromArgb(buffer[2], buffer[1], buffer[0]);
                            }
                            break;
                        #endregion

                        #region array(Numeric with count of width)
                        case 0x0a:
                            // Same element codes as case 0x07, but every row holds three elements;
                            // for example, sub-type 0x05 reads twelve bytes per row.
                            innerType = this.DbStream.ReadByte();
                            switch (innerType)
                            {
                                case 0x00://byte
                                    dt.Columns.Add(null, typeof(byte[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new byte[] { this.DbStream.ReadByte(), this.DbStream.ReadByte(), this.DbStream.ReadByte() };
                                    }
                                    break;

                                case 0x01://sbyte
                                    dt.Columns.Add(null, typeof(sbyte[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new sbyte[] { this.DbStream.ReadSByte(), this.DbStream.ReadSByte(), this.DbStream.ReadSByte() };
                                    }
                                    break;

                                case 0x02://ushort
                                    dt.Columns.Add(null, typeof(ushort[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new ushort[] { this.DbStream.ReadUInt16(), this.DbStream.ReadUInt16(), this.DbStream.ReadUInt16() };
                                    }
                                    break;

                                case 0x03://short
                                    dt.Columns.Add(null, typeof(short[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new short[] { this.DbStream.ReadInt16(), this.DbStream.ReadInt16(), this.DbStream.ReadInt16() };
                                    }
                                    break;

                                case 0x04://uint
                                    dt.Columns.Add(null, typeof(uint[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new uint[] { this.DbStream.ReadUInt32(), this.DbStream.ReadUInt32(), this.DbStream.ReadUInt32() };
                                    }
                                    break;

                                case 0x05://int
                                    dt.Columns.Add(null, typeof(int[]));

                                    for (int m = 0; m < r; m++)
                                    {
                                        dt.Rows[m][l] = new int[] { this.DbStream.ReadInt32(), this.DbStream.ReadInt32(), this.DbStream.ReadInt32() };
                                    }
                                    break;

                                default:
                                    MessageBox.Show(columnType.ToString("X2") + "-" + innerType.ToString("X2") + " on " + (this.DbStream.BaseStream.Position - 2).ToString("X8"), "UnknownColumnType", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    this.DbStream.Close();
                                    return dt;
                            }
                            break;
                        #endregion

                        #region variable-width uint
                        case 0x0b:
                            // Element count shared by all rows of this column, 0 to 255.
                            byte width = this.DbStream.ReadByte();

                            dt.Columns.Add(null, typeof(uint[]));
                            for (int m = 0; m < r; m++)
                            {
                                // A fresh array for each row, holding width UInt32 values; width 3
                                // reads twelve bytes per row, and width 0 stores empty arrays and
                                // reads nothing.
                                uint[] buffer = new uint[width];

                                for (int i = 0; i < width; i++)
                                {
                                    buffer[i] = this.DbStream.ReadUInt32();
                                }

                                dt.Rows[m][l] = buffer;
                            }
                            break;
                        #endregion

                        default:
                            // Only one type byte was read, so Position minus 1 is its offset.
                            MessageBox.Show(columnType.ToString("X2") + " on " + (this.DbStream.BaseStream.Position - 1).ToString("X8"), "UnknownColumnType", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            this.DbStream.Close();
                            return dt;
                    }

                    // Refreshed after each finished column at every nesting level; the title shows
                    // Position * 100 / Length, so 50 bytes read of 200 shows 25%.
                    this.Analyze.Text = "Analyzing... " + (this.DbStream.BaseStream.Position * 100 / this.DbStream.BaseStream.Length).ToString() + "%";
                    // The raw byte offset is used as the bar value, matching the Maximum set from
                    // the stream length in the constructor.
                    this.Analyze.Progress.Value = checked((int)this.DbStream.BaseStream.Position);

                }
            }
            else
            {
                // With no rows, c untyped columns are created and no column descriptors are read,
                // so the reader stops just after the eight-byte header; a negative c leaves the
                // table without columns.
                dt = new DataTable("-");//none

                for (int l = 0; l < c; l++)
                {
                    dt.Columns.Add();
                }
            }
            // Tables that met an unknown type code have already returned above with their partial
            // columns.
            return dt;
        }


    }

}
