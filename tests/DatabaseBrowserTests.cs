/*
 * Feeds DatabaseBrowser streams built with DatabaseReaderTests.Data, then reads back its grid and
 * status strip. The tests check the text each column kind shows in the grid and the column and
 * record counts. They also check that a chosen encoding rereads the open stream until SetStream
 * resets it to Encoding.Default.
 */
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace ZaldeRix
{
    [TestFixture]
    public class DatabaseBrowserTests
    {
        /// <summary>
        /// Returns the first control of type T, or null; only the form's own Controls are searched,
        /// not controls nested inside them.
        /// </summary>
        static T Find<T>(Form form) where T : Control
        {
            foreach (Control control in form.Controls)
                if (control is T)
                    return (T)control;
            return null;
        }

        [Test]
        public void OpenedTableShowsItsCellsAsTheyFormatThem()
        {
            DatabaseBrowser browser = new DatabaseBrowser();
            browser.SetStream(DatabaseReaderTests.Data(w =>
            {
                // Four columns and two records. Each column gives its type bytes and then one
                // value per record, so this column holds 1 and 6, shown as eight binary digits
                // with the highest bit first.
                w.Write(4); w.Write(2);
                w.Write(new byte[] { 0x04, 0x01, 0x01, 0x06 });
                w.Write(new byte[] { 0x07, 0x00, 1, 2, 3, 4 });
                // Colour values take three bytes each; 0A 14 1E is shown as #1E140A, so the hex
                // text lists the bytes in reverse.
                w.Write(new byte[] { 0x09, 0x0A, 0x14, 0x1E, 0x00, 0x80, 0xFF });
                // A text column four bytes wide: the first value stops at its zero byte and shows
                // "ab".
                w.Write((byte)0x01); w.Write((ushort)4); w.Write(Encoding.ASCII.GetBytes("ab\0zwxyz"));
            }));

            DataGridView grid = Find<DataGridView>(browser);
            Assert.AreEqual(new object[] { "00000001", "{1,2}", "#1E140A", "ab" }, FormattedRow(grid, 0));
            Assert.AreEqual(new object[] { "00000110", "{3,4}", "#FF8000", "wxyz" }, FormattedRow(grid, 1));
            Assert.AreEqual("4 columns, 2 records", Find<StatusStrip>(browser).Items[0].Text);
            browser.Dispose();
        }

        static object[] FormattedRow(DataGridView grid, int row)
        {
            object[] values = new object[grid.ColumnCount];
            for (int column = 0; column < values.Length; column++)
                values[column] = grid.Rows[row].Cells[column].FormattedValue;
            return values;
        }

        [Test]
        public void CodecRereadsTheStreamUntilAnotherIsOpened()
        {
            DatabaseBrowser browser = new DatabaseBrowser();
            browser.SetStream(DatabaseReaderTests.Data(w =>
            {
                w.Write(1); w.Write(1);
                w.Write((byte)0x01); w.Write((ushort)4); w.Write(new byte[] { 0xC7, 0xD1, 0xB1, 0xDB });
            }));
            DataGridView grid = Find<DataGridView>(browser);
            ToolStripItem codecName = Find<StatusStrip>(browser).Items[1];

            browser.SetEncoding(Encoding.GetEncoding(949));
            Assert.AreEqual("\uD55C\uAE00", grid.Rows[0].Cells[0].FormattedValue);
            Assert.AreEqual(949, browser.Codec.CodePage);
            Assert.AreEqual(browser.Codec.EncodingName, codecName.Text);

            browser.SetStream(browser.DbStream);
            Assert.AreEqual(Encoding.Default, browser.Codec);
            Assert.AreEqual(Encoding.Default.EncodingName, codecName.Text);
            Assert.AreNotEqual("\uD55C\uAE00", grid.Rows[0].Cells[0].FormattedValue);
            browser.Dispose();
        }
    }
}
