/*
 * Checks the main window at start and the about box. The caption, both tab titles and the header
 * buttons must be present, and F1 and the about button must each open a KyAbout that Bağla hides.
 * The footer link and the about box's site button must each pass the site address to xdg-open,
 * which a logging script on PATH replaces.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ObleRio.KodlasmaDbf.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsCaptionTabsAndHeaderButtons()
        {
            using (var form = Ui.Open())
            {
                Assert.Equal("Kodlaşma və DBF Baxıcı – ObleRio", form.Text);
                var tabs = Ui.All(form).OfType<TabControl>().Single();
                Assert.Equal(new[] { "Mətn kodlaşması", "DBF baxıcı" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                var buttons = Ui.All(form).OfType<Button>().Select(b => b.Text).ToList();
                Assert.Contains("ObleRio haqqında", buttons);
                Assert.Contains("Nümunə", buttons);
            }
        }

        [Fact]
        public void F1AndAboutButtonOpenTheAboutBoxAndBağlaClosesIt()
        {
            using (var form = Ui.Open())
            {
                // Both ways of opening run in turn, and each iteration queues its own dialog
                // handler.
                foreach (var open in new Action[] { () => Ui.Key(Ui.All(form).OfType<TextBox>().First(), Keys.F1), () => Ui.Click(form, "ObleRio haqqında") })
                {
                    Form about = null;
                    string[] texts = null;
                    // The box is modal, so the handler reads its labels and closes it before
                    // open() returns.
                    Ui.OnDialog(d =>
                    {
                        about = d;
                        texts = Ui.All(d).OfType<Label>().Select(l => l.Text).ToArray();
                        Ui.Click(d, "Bağla");
                    });
                    open();
                    Assert.IsType<KyAbout>(about);
                    Assert.Contains("Kodlaşma və DBF Baxıcı", texts);
                    Assert.Contains(texts, t => t.StartsWith("İki alət bir yerdə"));
                    // Bağla hides the box.
                    Assert.False(about.Visible);
                }
            }
        }

        [Fact]
        public void FooterLinkAndAboutSiteButtonHandTheSiteToTheOpener()
        {
            // An opener on PATH that writes down the address it was given.
            string dir = Path.Combine(Path.GetTempPath(), "kyopener" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "opened.txt");
            // The script appends its first argument to the log, one line per call.
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" >> " + log + "\n");
            // WaitForExit ensures the script is executable before anything runs it.
            System.Diagnostics.Process.Start("chmod", "+x " + dir + "/xdg-open").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending puts the script ahead of any real xdg-open; the finally block restores
            // PATH.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                using (var form = Ui.Open())
                {
                    var link = Ui.All(form).OfType<LinkLabel>().Single();
                    // OnLinkClicked is protected, so reflection raises the click without a mouse.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                    Ui.OnDialog(d =>
                    {
                        Ui.Click(d, "oblerio.example saytına keç");
                        Ui.Click(d, "Bağla");
                    });
                    Ui.Click(form, "ObleRio haqqında");
                }
                // The opener runs as a separate process, so the test polls up to 50 × 100 ms for
                // both lines.
                for (int i = 0; i < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length < 2); i++)
                    System.Threading.Thread.Sleep(100);
                // One line for the footer link and one for the about box's site button.
                Assert.Equal(new[] { "https://oblerio.example", "https://oblerio.example" }, File.ReadAllLines(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }
    }
}
