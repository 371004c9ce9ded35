/*
 * Tests the text-encoding tab: loading a file's bytes under the source page, converting to the
 * target page, saving the converted bytes, replacing characters the target lacks, and the messages
 * shown when there is nothing to save. The panes and page lists are found by order: multiline text
 * boxes, then the first two combo boxes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ObleRio.KodlasmaDbf.Tests
{
    public class EncodingTests
    {
        /// <summary>
        /// 26 characters, each a single byte in 1251, which matches the "26 bayt" status.
        /// </summary>
        private const string Cyrillic = "Хлеб Баку;0,85;ООО Тичарет";

        private static TextBox[] Panes(Form form) => Ui.All(form).OfType<TextBox>().Where(t => t.Multiline).ToArray();

        // Mənbə and Hədəf, in that order.
        private static ComboBox[] Pages(Form form) => Ui.All(form).OfType<ComboBox>().Take(2).ToArray();

        private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

        [Fact]
        public void LoadDecodesTheFileWithTheSourcePageAndConvertKeepsLaterEdits()
        {
            string path = TempFile();
            File.WriteAllBytes(path, Encoding.GetEncoding(1251).GetBytes(Cyrillic));
            using (var form = Ui.Open())
            {
                Ui.OnDialog(d => Ui.FileName(d, path));
                Ui.Click(form, "Fayldan yüklə (bayt)");
                var source = Panes(form)[0];
                Assert.Equal(Cyrillic, source.Text);
                Assert.Equal("Yükləndi (26 bayt): " + path, form.Status);

                // The caret is moved to the end so the typed '!' is appended.
                source.SelectionStart = source.TextLength;
                Ui.Type(source, '!');
                Ui.Click(form, "Çevir ▸");
                // Convert works on the pane's current text, including edits made after loading.
                Assert.Equal(Cyrillic + "!", Panes(form)[1].Text);

                // A new load drops the edit: another source page re-decodes the file's bytes.
                Ui.OnDialog(d => Ui.FileName(d, path));
                Ui.Click(form, "Fayldan yüklə (bayt)");
                // Index 2 on the source list decodes as 866, as the expected value shows.
                Pages(form)[0].SelectedIndex = 2;
                Ui.Click(form, "Çevir ▸");
                Assert.Equal(Encoding.GetEncoding(866).GetString(File.ReadAllBytes(path)), Panes(form)[1].Text);
            }
            File.Delete(path);
        }

        [Fact]
        public void ConvertTo866AndSaveWritesThe866Bytes()
        {
            string path = TempFile();
            using (var form = Ui.Open())
            {
                Panes(form)[0].Text = Cyrillic;
                Pages(form)[1].SelectedIndex = 2;
                Ui.Click(form, "Çevir ▸");
                // The target pane shows the same text; only the bytes that Yadda saxla writes
                // differ.
                Assert.Equal(Cyrillic, Panes(form)[1].Text);
                Assert.Equal("Çevrildi: Windows-1251 (kiril) → DOS-866 (kiril)", form.Status);
                Ui.OnDialog(d => Ui.FileName(d, path));
                Ui.Click(form, "Yadda saxla");
            }
            Assert.Equal(Encoding.GetEncoding(866).GetBytes(Cyrillic), File.ReadAllBytes(path));
            Assert.NotEqual(Encoding.GetEncoding(1251).GetBytes(Cyrillic), File.ReadAllBytes(path));
            File.Delete(path);
        }

        [Fact]
        public void CharactersTheTargetLacksBecomeTheReplacement()
        {
            using (var form = Ui.Open())
            {
                Panes(form)[0].Text = "Хлеб 0,85";
                // Index 4 is a page without Cyrillic, so each of the four letters becomes '?'
                // while the digits and comma pass through.
                Pages(form)[1].SelectedIndex = 4;
                Ui.Click(form, "Çevir ▸");
                Assert.Equal("???? 0,85", Panes(form)[1].Text);
            }
        }

        [Fact]
        public void SaveWithNothingConvertedShowsTheMessageInsteadOfTheDialog()
        {
            using (var form = Ui.Open())
                Assert.Equal("Əvvəlcə çevirin.", Ui.MessageOf(form, "Yadda saxla"));
        }

        [Fact]
        public void DemoLeavesTheCyrillicSampleInBothPanes()
        {
            using (var form = Ui.Open())
            {
                Ui.Click(form, "Nümunə");
                var panes = Panes(form);
                Assert.StartsWith("Товар;Цена;Поставщик", panes[0].Text);
                // The demo leaves the same text in both panes.
                Assert.Equal(panes[0].Text, panes[1].Text);
            }
        }
    }
}
