/*
 * Tests the DBF tab through the main window and Dbf.Read directly. The UI tests open a file
 * through the dialog, then check the grid's headers and cells, the summary label, re-decoding
 * under another code page, CSV export and the demo. The direct tests check deleted records,
 * truncated data, the stored header length and version names. Table() takes the demo table and
 * puts a Cyrillic value into the first record. Write puts the bytes in a temp file, and each
 * dialog answer is registered with Ui.OnDialog before the click that opens the dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ObleRio.KodlasmaDbf.Tests
{
    public class DbfTests
    {
        /// <summary>
        /// 193 = 32-byte file header + 5 field descriptors of 32 bytes + 1 terminator byte; 59 = 1
        /// deletion flag + 6 + 24 + 10 + 10 + 8 field bytes.
        /// </summary>
        private const int HeaderLen = 193, RecLen = 59;
        /// <summary>
        /// 16 characters, with a quote and a semicolon, to exercise CSV quoting and the separator.
        /// </summary>
        private const string Bread = "Хлеб \"Баку\"; 1шт";
        private static readonly Encoding Win1251 = Encoding.GetEncoding(1251);

        // The demo table in 1251 with the first record's AD cell in Cyrillic.
        private static byte[] Table()
        {
            var data = Dbf.BuildDemo(Win1251);
            var cell = Win1251.GetBytes(Bread.PadRight(24));
            // The +1 skips record 1's deletion flag and the +6 skips KOD, so the 24 bytes land
            // exactly on AD. In 1251 each character is one byte, so the padded text is exactly 24
            // bytes.
            Array.Copy(cell, 0, data, HeaderLen + 1 + 6, 24);
            return data;
        }

        private static string Write(byte[] data)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dbf");
            File.WriteAllBytes(path, data);
            return path;
        }

        // The main window with the DBF tab chosen, so that its buttons can be clicked.
        private static MainForm OpenOnDbfTab()
        {
            var form = Ui.Open();
            // Index 1 is the second page, "DBF baxıcı".
            Ui.All(form).OfType<TabControl>().Single().SelectedIndex = 1;
            Application.DoEvents();
            return form;
        }

        private static DataGridView Grid(Form form) => Ui.All(form).OfType<DataGridView>().Single();

        // The summary label, last in the DBF tab's bar.
        private static string Info(Form form)
        {
            // The bar is found through its open button, and the summary label is its last control.
            var bar = Ui.All(form).OfType<Button>().First(b => b.Text == ".dbf aç...").Parent;
            return bar.Controls[bar.Controls.Count - 1].Text;
        }

        private static void OpenFile(Form form, string path)
        {
            // The dialog is modal, so the click blocks until it closes; the answer must be queued
            // before the click.
            Ui.OnDialog(d => Ui.FileName(d, path));
            Ui.Click(form, ".dbf aç...");
        }

        [Fact]
        public void OpenShowsFieldsRowsAndSummaryAndReportsAFileThatIsNotADbf()
        {
            // 31 bytes is one short of the 32-byte file header.
            string table = Write(Table()), small = Write(new byte[31]);
            using (var form = OpenOnDbfTab())
            {
                OpenFile(form, table);
                var grid = Grid(form);
                Assert.Equal(new[] { "KOD (C6)", "AD (C24)", "VOEN (C10)", "QIYMET (N10)", "TARIX (D8)" },
                    grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                // The placeholder row for new entries is not a record.
                Assert.Equal(4, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
                Assert.Equal(new object[] { "1001", Bread, "1300512345", "0.85", "20261101" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                // With one record marked deleted, the test below expects "3/4", so the first
                // number counts the records shown and the second the total.
                Assert.Equal("dBASE III · 5 sahə · 4/4 yazı · yazı uz. 59 bayt", Info(form));

                OpenFile(form, small);
                // The failure appears in the summary label rather than in a message box.
                Assert.Equal("Xəta: Fayl çox kiçikdir — DBF deyil.", Info(form));
            }
            File.Delete(table);
            File.Delete(small);
        }

        [Fact]
        public void ChoosingAnotherCodePageRedecodesTheOpenTable()
        {
            string table = Write(Table());
            using (var form = OpenOnDbfTab())
            {
                OpenFile(form, table);
                // Deleting the file here shows that re-decoding uses bytes kept in memory, not a
                // fresh read of the file.
                File.Delete(table);
                Ui.All(form).OfType<ComboBox>().Last().SelectedIndex = 2;
                // The expected cell is the 1251 bytes read as 866, which is what switching the
                // page should give.
                var cell = Encoding.GetEncoding(866).GetString(Win1251.GetBytes(Bread));
                Assert.Equal(cell, Grid(form).Rows[0].Cells[1].Value);
                // Guards against a page change that leaves the text unchanged.
                Assert.NotEqual(Bread, cell);
            }
        }

        [Fact]
        public void CsvExportQuotesEveryCellUnderBareFieldNames()
        {
            string table = Write(Table()), csv = Path.ChangeExtension(table, ".csv");
            using (var form = OpenOnDbfTab())
            {
                OpenFile(form, table);
                Ui.OnDialog(d => Ui.FileName(d, csv));
                Ui.Click(form, "CSV ixrac");
            }
            var bytes = File.ReadAllBytes(csv);
            // The CSV starts with the UTF-8 byte order mark.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            var lines = File.ReadAllLines(csv, Encoding.UTF8);
            // One header line plus the 4 records.
            Assert.Equal(5, lines.Length);
            Assert.Equal("KOD;AD;VOEN;QIYMET;TARIX", lines[0]);
            // Every cell is quoted and inner quotes are doubled, so the semicolon in AD stays
            // inside one cell; the header is neither quoted nor followed by types.
            Assert.Equal("\"1001\";\"Хлеб \"\"Баку\"\"; 1шт\";\"1300512345\";\"0.85\";\"20261101\"", lines[1]);
            File.Delete(table);
            File.Delete(csv);
        }

        [Fact]
        public void CsvWithNoTableShowsTheMessage()
        {
            using (var form = OpenOnDbfTab())
                Assert.Equal("Əvvəlcə DBF açın.", Ui.MessageOf(form, "CSV ixrac"));
        }

        [Fact]
        public void DemoShowsTheSampleTable()
        {
            using (var form = Ui.Open())
            {
                Ui.Click(form, "Nümunə");
                Assert.Equal("dBASE III · 5 sahə · 4/4 yazı · yazı uz. 59 bayt", Info(form));
                Assert.Equal("1004", Grid(form).Rows[3].Cells[0].Value);
            }
        }

        [Fact]
        public void ReadSkipsDeletedRecordsStopsAtTheEndAndStartsAtTheHeaderLength()
        {
            var deleted = Table();
            // HeaderLen + RecLen is record 2's deletion flag; '*' marks it deleted, so 1002 is
            // skipped.
            deleted[HeaderLen + RecLen] = (byte)'*';
            var (_, rows, info) = Dbf.Read(deleted, Win1251);
            Assert.Equal(new[] { "1001", "1003", "1004" }, rows.Select(r => r[0]));
            Assert.Contains("3/4 yazı", info);

            // 193 + 118 + 10 = 321 bytes: two whole records and 10 bytes of the third, which is
            // dropped.
            var truncated = Table().Take(HeaderLen + 2 * RecLen + 10).ToArray();
            Assert.Equal(2, Dbf.Read(truncated, Win1251).rows.Count);

            // Visual FoxPro keeps 263 more header bytes after the terminator.
            var data = Table();
            var padded = data.Take(HeaderLen).Concat(new byte[263]).Concat(data.Skip(HeaderLen)).ToArray();
            // Bytes 8 and 9 hold the header length, low byte first: 456 gives 0xC8 and 0x01.
            // Record 1 is found only if the reader starts there.
            padded[8] = (HeaderLen + 263) & 0xFF;
            padded[9] = (HeaderLen + 263) >> 8;
            Assert.Equal(Bread, Dbf.Read(padded, Win1251).rows[0][1]);
        }

        [Fact]
        public void ReadNamesTheVersionAndRefusesUnder32Bytes()
        {
            var data = Table();
            foreach (var (sign, name) in new[] { (0x03, "dBASE III"), (0x04, "dBASE IV"), (0x30, "Visual FoxPro"), (0x83, "0x83") })
            {
                data[0] = (byte)sign;
                Assert.StartsWith(name + " · ", Dbf.Read(data, Win1251).info);
            }
            // Assert.Throws matches the exact type, so Read must throw a plain Exception.
            Assert.Throws<Exception>(() => Dbf.Read(new byte[31], Win1251));
        }
    }
}
