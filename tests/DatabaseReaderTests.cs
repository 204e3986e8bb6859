/*
 * Checks how DatabaseReader turns a little-endian stream into a DataTable. A stream gives the
 * column count and the row count, then each column in turn: its type byte, any sub-type byte, and
 * one value per row. Tests build streams through Data, read them as UTF-8 and compare column types
 * and cells. The last two tests check how an unknown type or an impossible row count ends the
 * read, with no ProgressForm left open.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace ZaldeRix
{
    [TestFixture]
    public class DatabaseReaderTests
    {
        /// <summary>
        /// Builds a stream from little-endian values written by the test.
        /// </summary>
        internal static MemoryStream Data(Action<BinaryWriter> write)
        {
            // After writing, the position is left at the end of the data; the stream is not
            // rewound here.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            write(writer);
            writer.Flush();
            return stream;
        }

        static DataTable Read(Action<BinaryWriter> write)
        {
            return new DatabaseReader(Data(write), Encoding.UTF8).Table;
        }

        static Type[] ColumnTypes(DataTable table)
        {
            Type[] types = new Type[table.Columns.Count];
            for (int column = 0; column < types.Length; column++)
                types[column] = table.Columns[column].DataType;
            return types;
        }

        [Test]
        public void NumericColumnsTakeTheirWidths()
        {
            DataTable table = Read(w =>
            {
                // Type 0x00 takes a sub-type from 0 to 5, giving byte, sbyte, ushort, short, uint
                // and int of widths 1, 1, 2, 2, 4 and 4. Type 0x02 reads one byte and 0x05 one
                // uint, with no sub-type byte.
                w.Write(8); w.Write(1);
                w.Write(new byte[] { 0x00, 0x00, 0xFE });
                w.Write(new byte[] { 0x00, 0x01, 0xFE });
                w.Write(new byte[] { 0x00, 0x02 }); w.Write((ushort)65534);
                w.Write(new byte[] { 0x00, 0x03 }); w.Write((short)-2);
                w.Write(new byte[] { 0x00, 0x04 }); w.Write(4294967294u);
                w.Write(new byte[] { 0x00, 0x05 }); w.Write(-2);
                w.Write(new byte[] { 0x02, 0x07 });
                w.Write((byte)0x05); w.Write(4000000000u);
            });

            Assert.AreEqual(new[] { typeof(byte), typeof(sbyte), typeof(ushort), typeof(short), typeof(uint), typeof(int), typeof(byte), typeof(uint) }, ColumnTypes(table));
            Assert.AreEqual(new object[] { 254, -2, 65534, -2, 4294967294u, -2, 7, 4000000000u }, table.Rows[0].ItemArray);
        }

        [Test]
        public void BitFlagColumnsPutBitZeroFirst()
        {
            DataTable table = Read(w =>
            {
                w.Write(3); w.Write(1);
                // Type 0x04 is followed by a width in bytes (1, 2 or 4), and each value becomes a
                // bool array eight times that long. Here 0x05 sets bits 0 and 2, giving true at
                // indexes 0 and 2.
                w.Write(new byte[] { 0x04, 0x01, 0x05 });
                w.Write(new byte[] { 0x04, 0x02 }); w.Write((ushort)0x0100);
                w.Write(new byte[] { 0x04, 0x04 }); w.Write(0x80000000u);
            });

            bool[] flags8 = (bool[])table.Rows[0][0], flags16 = (bool[])table.Rows[0][1], flags32 = (bool[])table.Rows[0][2];
            Assert.AreEqual(new[] { true, false, true, false, false, false, false, false }, flags8);
            Assert.AreEqual(new[] { 16, 8, 8 }, new[] { flags16.Length, Array.IndexOf(flags16, true), Array.LastIndexOf(flags16, true) });
            Assert.AreEqual(new[] { 32, 31, 31 }, new[] { flags32.Length, Array.IndexOf(flags32, true), Array.LastIndexOf(flags32, true) });
        }

        [Test]
        public void UIntArrayColumnsFollowTheirSubTypes()
        {
            DataTable table = Read(w =>
            {
                w.Write(5); w.Write(1);
                // After 0x06 0x00 a third byte picks the layout: 0 reads one ushort, 1 reads two
                // ushorts, and 3 reads two ushorts and then a byte.
                w.Write(new byte[] { 0x06, 0x00, 0x00 }); w.Write((ushort)1);
                w.Write(new byte[] { 0x06, 0x00, 0x01 }); w.Write((ushort)2); w.Write((ushort)3);
                w.Write(new byte[] { 0x06, 0x00, 0x03 }); w.Write((ushort)4); w.Write((ushort)5); w.Write((byte)6);
                // Sub-type 2 reads one ushort and sub-type 4 reads two bytes; every layout still
                // ends up as a uint[] column.
                w.Write(new byte[] { 0x06, 0x02 }); w.Write((ushort)7);
                w.Write(new byte[] { 0x06, 0x04, 0x08, 0x09 });
            });

            Assert.AreEqual(new[] { typeof(uint[]), typeof(uint[]), typeof(uint[]), typeof(uint[]), typeof(uint[]) }, ColumnTypes(table));
            Assert.AreEqual(new object[] { new uint[] { 1 }, new uint[] { 2, 3 }, new uint[] { 4, 5, 6 }, new uint[] { 7 }, new uint[] { 8, 9 } }, table.Rows[0].ItemArray);
        }

        [Test]
        public void PairAndTripleColumnsHoldTwoAndThreeElements()
        {
            int[] widths = { 1, 1, 2, 2, 4, 4 };
            DataTable table = Read(w =>
            {
                w.Write(12); w.Write(1);
                foreach (byte code in new byte[] { 0x07, 0x0a })
                    for (byte element = 0; element < widths.Length; element++)
                    {
                        w.Write(new byte[] { code, element });
                        // Type 0x07 cells hold two elements and 0x0a cells hold three. The values
                        // -1, -2 and -3 are written cut to the element's width, so the unsigned
                        // columns read them as 255, 65535, 4294967295 and so on.
                        for (int value = 1; value <= (code == 0x07 ? 2 : 3); value++)
                            w.Write(BitConverter.GetBytes(-value), 0, widths[element]);
                    }
            });

            Type[] elements = { typeof(byte[]), typeof(sbyte[]), typeof(ushort[]), typeof(short[]), typeof(uint[]), typeof(int[]) };
            for (int column = 0; column < 12; column++)
                Assert.AreEqual(elements[column % 6], table.Columns[column].DataType);
            Assert.AreEqual(new object[] {
                new[] { 255, 254 }, new[] { -1, -2 }, new[] { 65535, 65534 }, new[] { -1, -2 }, new[] { 4294967295, 4294967294 }, new[] { -1, -2 },
                new[] { 255, 254, 253 }, new[] { -1, -2, -3 }, new[] { 65535, 65534, 65533 }, new[] { -1, -2, -3 }, new[] { 4294967295, 4294967294, 4294967293 }, new[] { -1, -2, -3 } },
                table.Rows[0].ItemArray);
        }

        [Test]
        public void ColorAndVariableWidthColumns()
        {
            DataTable table = Read(w =>
            {
                w.Write(4); w.Write(1);
                // Type 0x09 reads three bytes, here 0A 14 1E, in blue, green, red order, giving R
                // 30, G 20, B 10 with alpha 255.
                w.Write(new byte[] { 0x09, 0x0A, 0x14, 0x1E });
                // Type 0x0b is followed by a count byte and that many uints. A count of zero still
                // gives a uint[] column, holding an empty array.
                w.Write(new byte[] { 0x0b, 0x02 }); w.Write(5u); w.Write(6u);
                w.Write(new byte[] { 0x0b, 0x00 });
                w.Write(new byte[] { 0x02, 0x07 });
            });

            Color color = (Color)table.Rows[0][0];
            Assert.AreEqual(new[] { 255, 30, 20, 10 }, new[] { color.A, color.R, color.G, color.B });
            Assert.AreEqual(new object[] { new uint[] { 5, 6 }, new uint[0], 7 }, new[] { table.Rows[0][1], table.Rows[0][2], table.Rows[0][3] });
            Assert.AreEqual(typeof(uint[]), table.Columns[2].DataType);
        }

        [Test]
        public void NestedTablesAreReadRecursively()
        {
            DataTable table = Read(w =>
            {
                w.Write(2); w.Write(2);
                // A 0x03 column holds a whole table in each row, read with the same layout; the
                // first row's table has one row holding 42.
                w.Write((byte)0x03);
                w.Write(1); w.Write(1); w.Write(new byte[] { 0x02, 0x2A });
                // The second nested table has three columns and no rows, so no column bytes follow
                // it, and the outer column of 7 and 8 starts right after.
                w.Write(3); w.Write(0);
                w.Write(new byte[] { 0x02, 0x07, 0x08 });
            });

            // The asserted names follow each table's row count, with "-" for the table that has no
            // rows.
            Assert.AreEqual("2", table.TableName);
            DataTable first = (DataTable)table.Rows[0][0], second = (DataTable)table.Rows[1][0];
            Assert.AreEqual("1", first.TableName);
            Assert.AreEqual(42, first.Rows[0][0]);
            Assert.AreEqual("-", second.TableName);
            Assert.AreEqual(new[] { 0, 3 }, new[] { second.Rows.Count, second.Columns.Count });
            Assert.AreEqual(new object[] { 7, 8 }, new[] { table.Rows[0][1], table.Rows[1][1] });
        }

        [Test]
        public void UnknownColumnTypeStopsTheReadAtEveryLevel()
        {
            // The message box is modal; a timer on this thread closes it and counts it.
            int messages = 0;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form.Text == "UnknownColumnType") { form.Close(); messages++; break; }
            };
            timer.Start();
            DataTable table = Read(w =>
            {
                w.Write(3); w.Write(2);
                // Column 0 reads 1 and 2. The 0x03 after them opens column 1, whose first nested
                // table pairs 0x06 with sub-type 9, the case this test expects to stop the read.
                w.Write(new byte[] { 0x02, 0x01, 0x02, 0x03 });
                w.Write(1); w.Write(1); w.Write(new byte[] { 0x06, 0x09 });
                w.Write(1); w.Write(1); w.Write(new byte[] { 0x02, 0x2A });
                w.Write(new byte[] { 0x02, 0x07, 0x08 });
            });
            timer.Dispose();

            // The message is shown once, even though the stop ends both the nested table and the
            // outer table.
            Assert.AreEqual(1, messages);
            Assert.AreEqual(new object[] { 1, 2 }, new[] { table.Rows[0][0], table.Rows[1][0] });
            // The stopped nested table keeps no columns. The outer table keeps its two rows, the
            // finished column 0 and the column it stopped in.
            Assert.AreEqual(0, ((DataTable)table.Rows[0][1]).Columns.Count);
            Assert.AreEqual(new[] { 2, 2 }, new[] { table.Rows.Count, table.Columns.Count });
            Assert.AreEqual(DBNull.Value, table.Rows[1][1]);
            foreach (Form form in Application.OpenForms)
                Assert.IsNotInstanceOf<ProgressForm>(form);
        }

        [Test]
        public void RowCountBeyondTheDataIsRejectedAndItsProgressWindowClosed()
        {
            // One column claims 1000 rows, but only two bytes follow the counts.
            InvalidDataException error = Assert.Throws<InvalidDataException>(() => Read(w => { w.Write(1); w.Write(1000); w.Write((short)0); }));

            // 00000004 matches the offset of the row count, just after the four-byte column count.
            Assert.AreEqual("Row count 1000 exceeds the remaining data on 00000004", error.Message);
            foreach (Form form in Application.OpenForms)
                Assert.IsNotInstanceOf<ProgressForm>(form);
        }
    }
}
