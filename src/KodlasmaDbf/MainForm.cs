/*
 * A two-tab Windows Forms tool: one tab re-decodes text between a fixed set of code pages, the
 * other shows a .dbf file in a grid and exports it to CSV. Both tabs keep the raw file bytes
 * (_pendingBytes, _dbfData), so a different code page can be applied to the original data rather
 * than to text already decoded. Every combo box index maps straight into the Codes array. LoadDemo
 * fills both tabs with generated 1251 data, and PrepareShot runs it before switching to the DBF
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ObleRio.KodlasmaDbf
{
    public class MainForm : KyForm
    {
        private const string AboutText = "İki alət bir yerdə: (1) mətn faylının kodlaşmasını (UTF-8, Windows-1251, DOS-866, Latin) çevirir — köhnə 1C/DOS ixraclarındakı \"krakozyabr\" problemini həll edir; (2) .dbf (dBASE/FoxPro) faylını oflayn açıb cədvəl kimi göstərir.\n\n1C-nin köhnə mübadilə fayllarını, qiymət siyahılarını və köhnə bazaları 1C olmadan oxumaq üçün.";

        /// <summary>
        /// Label and Windows code page pairs. The order matters because each combo box's
        /// SelectedIndex is used as an index into this array, so index 1 is 1251 and index 0 is
        /// UTF-8.
        /// </summary>
        private static readonly (string L, int Cp)[] Codes =
        {
            ("UTF-8", 65001), ("Windows-1251 (kiril)", 1251), ("DOS-866 (kiril)", 866),
            ("Windows-1254 (türk)", 1254), ("Latin-1 (1252)", 1252)
        };

        private readonly TabControl _tabs = new TabControl();
        private readonly TextBox _in = new TextBox();
        private readonly TextBox _out = new TextBox();
        private readonly ComboBox _from = new ComboBox();
        private readonly ComboBox _to = new ComboBox();
        /// <summary>
        /// Raw bytes of the last loaded file or the demo. ConvertText drops them once the user
        /// edits the source box.
        /// </summary>
        private byte[] _pendingBytes;

        private readonly DataGridView _dbf = new DataGridView();
        private readonly ComboBox _dbfEnc = new ComboBox();
        private readonly Label _dbfInfo = new Label();
        /// <summary>
        /// Raw bytes of the opened .dbf file. They are kept so a change of encoding can re-run
        /// ParseDbf without reading the file again.
        /// </summary>
        private byte[] _dbfData;

        public MainForm()
            : base("Kodlaşma və DBF Baxıcı", "Mətn kodlaşmasını çevir · .dbf faylını oxu", AboutText)
        {
            // The tab pages are added in this order, so index 0 is the text tab and index 1 is the
            // DBF tab, which PrepareShot relies on.
            Ky.StyleTabs(_tabs);
            _tabs.Dock = DockStyle.Fill;
            _tabs.ItemSize = new Size(200, 32);
            _tabs.TabPages.Add(BuildEnc());
            _tabs.TabPages.Add(BuildDbf());
            Body.Controls.Add(_tabs);
            HeaderButtons.Controls.Add(Ky.Btn("Nümunə", true,
                (s, e) => LoadDemo()));

            Status = "Kodlaşma çevirici və ya DBF baxıcı tabını seçin.";
        }

        /// <summary>
        /// Returns UTF-8 when the runtime cannot supply the code page, because Encoding.GetEncoding
        /// throws in that case. The text is then decoded as UTF-8 without any warning instead of
        /// failing.
        /// </summary>
        private static Encoding Enc(int cp)
        {
            try { return Encoding.GetEncoding(cp); }
            catch { return Encoding.UTF8; }
        }

        // ---------------- Encoding tab ----------------
        private TabPage BuildEnc()
        {
            var page = new TabPage("Mətn kodlaşması") { BackColor = Color.White, Padding = new Padding(12) };

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, WrapContents = false };
            bar.Controls.Add(Ky.Btn("Fayldan yüklə (bayt)", false,
                (s, e) => LoadTextFile()));
            bar.Controls.Add(new Label { Text = "Mənbə:", AutoSize = true, ForeColor = Ky.Gray,
                Margin = new Padding(10, 9, 4, 0) });
            _from.DropDownStyle = ComboBoxStyle.DropDownList; _from.Width = 180; _from.Margin = new Padding(0, 5, 0, 0);
            _to.DropDownStyle = ComboBoxStyle.DropDownList; _to.Width = 180; _to.Margin = new Padding(0, 5, 0, 0);
            foreach (var c in Codes) { _from.Items.Add(c.L); _to.Items.Add(c.L); }
            // Together with SelectedIndex 0 on the next line, the default is 1251 → UTF-8.
            _from.SelectedIndex = 1; // Win-1251 (1C ixraclarında ən çox görülür)
            _to.SelectedIndex = 0;
            bar.Controls.Add(_from);
            bar.Controls.Add(new Label { Text = "→ Hədəf:", AutoSize = true, ForeColor = Ky.Gray,
                Margin = new Padding(8, 9, 4, 0) });
            bar.Controls.Add(_to);
            bar.Controls.Add(Ky.Btn("Çevir ▸", true, (s, e) => ConvertText()));
            bar.Controls.Add(Ky.Btn("Yadda saxla", false, (s, e) => SaveText()));

            void Cfg(TextBox tb)
            {
                tb.Multiline = true; tb.Dock = DockStyle.Fill;
                tb.ScrollBars = ScrollBars.Both; tb.WordWrap = false;
                tb.Font = Ky.Mono; tb.BorderStyle = BorderStyle.FixedSingle;
            }
            var split = new TableLayoutPanel
            {
                Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, BackColor = Color.White
            };
            split.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            split.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            Cfg(_in);
            Cfg(_out);
            _out.ReadOnly = true;
            // The two boxes sit side by side in a two-column 50/50 table.
            split.Controls.Add(Wrap("Mənbə mətn (seçilmiş kodlaşma ilə oxunur)", _in), 0, 0);
            split.Controls.Add(Wrap("Nəticə (hədəf kodlaşma)", _out), 1, 0);

            // The split is added before the bar on purpose. WinForms docks the last-added control
            // first, so the bar takes the top strip and the Fill split gets the space that
            // remains.
            page.Controls.Add(split);
            page.Controls.Add(bar);
            return page;
        }

        private Control Wrap(string cap, Control c)
        {
            // The control is added before the caption label, so the label docks to the top and the
            // wrapped control fills the rest.
            return new Panel
            {
                Dock = DockStyle.Fill, Margin = new Padding(0, 4, 6, 0),
                Controls =
                {
                    c,
                    new Label { Dock = DockStyle.Top, Height = 22, Text = cap, Font = Ky.UiBold, ForeColor = Ky.Dark }
                }
            };
        }

        private void LoadTextFile()
        {
            using (var o = new OpenFileDialog
            {
                Filter = "Mətn / mübadilə faylları (*.txt;*.csv;*.xml;*.dat;*.prn)|*.txt;*.csv;*.xml;*.dat;*.prn|Bütün fayllar (*.*)|*.*"
            })
            {
                if (o.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    _pendingBytes = File.ReadAllBytes(o.FileName);
                    // The bytes are decoded with whatever source page is selected now. If that
                    // page is wrong, the text looks garbled, but the kept bytes let ConvertText
                    // decode them again once the user picks the right source page.
                    _in.Text = Enc(Codes[_from.SelectedIndex].Cp).GetString(_pendingBytes);
                    _in.Modified = false; // Mono keeps the edit flag when Text is set.
                    Status = "Yükləndi (" + Ky.Hr(_pendingBytes.Length) + "): " + o.FileName;
                }
                catch (Exception e) { Ky.Error(this, e, "Fayl oxunmadı"); }
            }
        }

        private void ConvertText()
        {
            try
            {
                var from = Enc(Codes[_from.SelectedIndex].Cp);
                var to = Enc(Codes[_to.SelectedIndex].Cp);
                // Once a file has been loaded and not edited, conversion starts from its raw bytes, so
                // changing the source code page re-decodes the original data instead of text that
                // was already mis-decoded. Without loaded bytes, the textbox text is encoded with
                // the source page and decoded back, which only round-trips characters that page
                // can represent.
                if (_in.Modified) _pendingBytes = null;
                byte[] bytes = _pendingBytes ?? from.GetBytes(_in.Text);
                string decoded = from.GetString(bytes);
                // The source box is refreshed with the correctly decoded text, so after conversion
                // the user sees both views.
                _in.Text = decoded;
                // Encoding to the target page and decoding again shows what will actually survive
                // the save. Characters the target page cannot hold are replaced by the encoder's
                // fallback character, so Cyrillic text sent to Latin-1 (1252) shows up as '?'.
                _out.Text = to.GetString(to.GetBytes(decoded));
                Status = "Çevrildi: " + Codes[_from.SelectedIndex].L + " → " + Codes[_to.SelectedIndex].L;
            }
            catch (Exception e) { Ky.Error(this, e, "Çevirmə xətası"); }
        }

        private void SaveText()
        {
            if (_out.TextLength == 0) { Ky.Info(this, "Əvvəlcə çevirin."); return; }
            using (var s = new SaveFileDialog { Filter = "Mətn faylı (*.txt)|*.txt", FileName = "cevrilmis.txt" })
            {
                if (s.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // The file is written with the target page's GetBytes, which adds no
                    // byte-order mark, even for UTF-8.
                    File.WriteAllBytes(s.FileName, Enc(Codes[_to.SelectedIndex].Cp).GetBytes(_out.Text));
                    Status = "Saxlanıldı (" + Codes[_to.SelectedIndex].L + "): " + s.FileName;
                }
                catch (Exception e) { Ky.Error(this, e, "Fayl yazılmadı"); }
            }
        }

        // ---------------- DBF tab ----------------
        private TabPage BuildDbf()
        {
            var page = new TabPage("DBF baxıcı") { BackColor = Color.White, Padding = new Padding(12) };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, WrapContents = false };
            bar.Controls.Add(Ky.Btn(".dbf aç...", false, (s, e) => OpenDbf()));
            bar.Controls.Add(new Label { Text = "Kodlaşma:", AutoSize = true, ForeColor = Ky.Gray,
                Margin = new Padding(10, 9, 4, 0) });
            _dbfEnc.DropDownStyle = ComboBoxStyle.DropDownList; _dbfEnc.Width = 180; _dbfEnc.Margin = new Padding(0, 5, 0, 0);
            foreach (var c in Codes) _dbfEnc.Items.Add(c.L);
            _dbfEnc.SelectedIndex = 1;
            // Changing the encoding decodes the kept bytes again with the new page. Before any
            // file is open, nothing happens.
            _dbfEnc.SelectedIndexChanged += (s, e) =>
            {
                if (_dbfData != null) ParseDbf();
            };
            bar.Controls.Add(_dbfEnc);
            bar.Controls.Add(Ky.Btn("CSV ixrac", false, (s, e) => DbfCsv()));
            _dbfInfo.AutoSize = true;
            _dbfInfo.ForeColor = Ky.Gray;
            _dbfInfo.Margin = new Padding(12, 10, 0, 0);
            bar.Controls.Add(_dbfInfo);

            Ky.StyleGrid(_dbf);
            _dbf.Dock = DockStyle.Fill;
            _dbf.ReadOnly = true;

            var card = new Panel
            {
                Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(1),
                Margin = new Padding(0, 4, 0, 0)
            };
            card.Controls.Add(_dbf);
            page.Controls.Add(card);
            // Same docking order as the text tab: the bar is added last so it takes the top and
            // the grid card fills the rest.
            page.Controls.Add(bar);
            return page;
        }

        private void OpenDbf()
        {
            using (var o = new OpenFileDialog
            {
                Filter = "DBF faylları (*.dbf)|*.dbf|Bütün fayllar (*.*)|*.*"
            })
            {
                if (o.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    _dbfData = File.ReadAllBytes(o.FileName);
                    // ParseDbf catches its own errors and returns false, so this catch only
                    // handles failures to read the file.
                    Status = (ParseDbf() ? "DBF açıldı: " : "DBF oxunmadı: ") + o.FileName;
                }
                catch (Exception e) { Ky.Error(this, e, "DBF oxunmadı"); }
            }
        }

        private bool ParseDbf()
        {
            try
            {
                // Dbf.Read runs before the grid is cleared. If it throws, the grid keeps showing
                // the previous table and only the info label shows the error.
                var (fields, rows, info) = Dbf.Read(_dbfData, Enc(Codes[_dbfEnc.SelectedIndex].Cp));
                _dbf.Columns.Clear();
                _dbf.Rows.Clear();
                foreach (var f in fields)
                    _dbf.Columns.Add(f.Name, f.Name + " (" + f.Type + (f.Len > 0 ? f.Len.ToString() : "") + ")");
                foreach (var r in rows) _dbf.Rows.Add(r);
                foreach (DataGridViewColumn c in _dbf.Columns) c.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                _dbfInfo.Text = info;
                return true;
            }
            catch (Exception e) { _dbfInfo.Text = "Xəta: " + e.Message; return false; }
        }

        private void DbfCsv()
        {
            if (_dbf.Columns.Count == 0) { Ky.Info(this, "Əvvəlcə DBF açın."); return; }
            using (var s = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "dbf_ixrac.csv" })
            {
                if (s.ShowDialog(this) != DialogResult.OK) return;
                var sb = new StringBuilder();
                // The header row uses the plain field names from the column Name, without the type
                // suffix, and they are not quoted.
                sb.AppendLine(string.Join(";", GetHeaders()));
                foreach (DataGridViewRow r in _dbf.Rows)
                {
                    // Skips the grid's placeholder row for new entries.
                    if (r.IsNewRow) continue;
                    // Values are separated by semicolons and every one is quoted, with inner
                    // quotes doubled, so 5"x is written as "5""x". A null cell becomes an empty ""
                    // field.
                    sb.AppendLine(string.Join(";", r.Cells.Cast<DataGridViewCell>()
                        .Select(c => "\"" + (c.Value ?? "").ToString().Replace("\"", "\"\"") + "\"")));
                }
                try
                {
                    // UTF8Encoding(true) makes WriteAllText write a UTF-8 byte-order mark at the
                    // start of the file.
                    File.WriteAllText(s.FileName, sb.ToString(), new UTF8Encoding(true));
                    Status = "CSV saxlanıldı: " + s.FileName;
                }
                catch (Exception e) { Ky.Error(this, e, "CSV yazılmadı"); }
            }
        }

        private IEnumerable<string> GetHeaders()
        {
            foreach (DataGridViewColumn c in _dbf.Columns) yield return c.Name;
        }

        private void LoadDemo()
        {
            // The source page is set to 1251 before ConvertText runs, because ConvertText decodes
            // the bytes with whatever _from holds.
            _from.SelectedIndex = 1; _to.SelectedIndex = 0;
            // The demo stores 1251 bytes as pending input, so it follows the same path as a loaded
            // file. The source page is set to 1251 first, which lets ConvertText decode the text
            // correctly.
            _pendingBytes = Enc(1251).GetBytes("Товар;Цена;Поставщик\r\nХлеб Баку;0,85;ООО Тичарет\r\nМолоко 2,5%;2,40;Анбар Плюс");
            _in.Text = Enc(1251).GetString(_pendingBytes);
            // Clearing the edit flag keeps ConvertText from dropping the demo bytes that were just
            // set.
            _in.Modified = false;
            ConvertText();
            // DBF: sintetik, kiril kodlaşması ilə
            _dbfEnc.SelectedIndex = 1;
            // If a .dbf was already open and the encoding index changed on the line above, the
            // change handler has already re-parsed the old bytes. The new demo bytes are then
            // shown by the explicit ParseDbf call below.
            _dbfData = Dbf.BuildDemo(Enc(1251));
            ParseDbf();
        }

        /// <summary>
        /// Loads the demo data into both tabs and then selects the DBF tab at index 1.
        /// </summary>
        protected override void PrepareShot()
        {
            LoadDemo();
            _tabs.SelectedIndex = 1;
        }
    }

    internal static class Program
    {
        /// <summary>
        /// Windows Forms and its file dialogs need the main thread to run in a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Ky.Run(() => new MainForm());
        }
    }
}
