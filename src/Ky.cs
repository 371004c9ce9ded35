/*
 * Holds the shared look that the program's windows read (brand colours, fonts, the version string
 * and blank placeholder images) and the small helpers that apply it. Run starts the message loop.
 * Btn and the two Style methods dress controls. Info and Error wrap message boxes, Hr turns byte
 * counts into short text, and OpenUrl passes an address to the platform's opener. All fields are
 * static readonly and are built once, when the class is first used, so every window shares the
 * same Font and Image instances.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ObleRio
{
    /// <summary>
    /// The window kit's shared look and small helpers: brand colours and fonts, buttons, message
    /// boxes and the application start.
    /// </summary>
    public static class Ky
    {
        /// <summary>
        /// Red fills a primary button and draws its border in Btn; Gray borders the other buttons,
        /// and Back shades alternate grid rows.
        /// </summary>
        public static readonly Color Red = Color.FromArgb(200, 16, 46);
        public static readonly Color Yellow = Color.FromArgb(255, 196, 0);
        public static readonly Color Dark = Color.FromArgb(33, 37, 41);
        public static readonly Color Gray = Color.FromArgb(108, 117, 125);
        public static readonly Color Back = Color.FromArgb(244, 245, 247);

        /// <summary>
        /// These fonts are shared across every control, so no caller may dispose them.
        /// </summary>
        public static readonly Font UiFont = new Font("Segoe UI", 9.75f);
        public static readonly Font UiBold = new Font("Segoe UI", 9.75f, FontStyle.Bold);
        public static readonly Font TitleFont = new Font("Segoe UI", 16f, FontStyle.Bold);
        public static readonly Font SubFont = new Font("Segoe UI", 9f);
        public static readonly Font Mono = new Font(FontFamily.GenericMonospace, 10f);

        /// <summary>
        /// Read from the assembly's metadata during type initialisation; Version.ToString prints
        /// the components the assembly version defines, joined by dots.
        /// </summary>
        public static readonly string Version = typeof(Ky).Assembly.GetName().Version.ToString();

        // Blank placeholders: the kit ships no art.
        public static readonly Icon AppIcon = Icon.FromHandle(new Bitmap(32, 32).GetHicon());
        public static readonly Image Mark = new Bitmap(48, 48);
        public static readonly Image Logo = new Bitmap(200, 200);

        /// <summary>
        /// Takes a factory rather than a form, so the form is built only after the two style calls;
        /// SetCompatibleTextRenderingDefault must run before any window is created. Application.Run
        /// returns when that form closes.
        /// </summary>
        public static void Run(Func<Form> create)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(create());
        }

        /// <summary>
        /// A primary button is red with white text and a red border; any other button is white with
        /// dark text and a gray border. AutoSize fits the button to the text plus its padding.
        /// </summary>
        public static Button Btn(string text, bool primary, EventHandler click)
        {
            var b = new Button
            {
                Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand,
                Font = UiBold, Padding = new Padding(8, 2, 8, 2), Margin = new Padding(4, 2, 4, 2),
                BackColor = primary ? Red : Color.White, ForeColor = primary ? Color.White : Dark
            };
            b.FlatAppearance.BorderColor = primary ? Red : Gray;
            b.Click += click;
            return b;
        }

        public static void StyleTabs(TabControl tabs)
        {
            // Fixed-size tabs, so that the caller's ItemSize takes effect.
            tabs.SizeMode = TabSizeMode.Fixed;
            tabs.Font = UiBold;
        }

        public static void StyleGrid(DataGridView grid)
        {
            grid.BackgroundColor = Color.White;
            grid.BorderStyle = BorderStyle.None;
            grid.RowHeadersVisible = false;
            // Without this the theme draws the headers and the dark header colours set below would
            // not show.
            grid.EnableHeadersVisualStyles = false;
            grid.ColumnHeadersDefaultCellStyle.BackColor = Dark;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            grid.ColumnHeadersDefaultCellStyle.Font = UiBold;
            grid.AlternatingRowsDefaultCellStyle.BackColor = Back;
        }

        public static void Info(IWin32Window owner, string text)
        {
            MessageBox.Show(owner, text, "ObleRio", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Only e.Message is shown, under the caller's title; the stack trace is not.
        /// </summary>
        public static void Error(IWin32Window owner, Exception e, string title)
        {
            MessageBox.Show(owner, e.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        // Byte count as people read it: 512 bayt, 1.5 KB, 2.3 MB.
        public static string Hr(long bytes)
        {
            // Values under 1024 stay in bytes. Otherwise the value is divided by 1024 once, then
            // again while it is at least 1024, stopping at GB. For example, 1536 gives 1.5 and
            // "1.5 KB", 1024 gives "1 KB" because of "0.#", and 5 TB stays at "5120 GB". The
            // decimal separator follows the current culture.
            string[] units = { "KB", "MB", "GB" };
            if (bytes < 1024) return bytes + " bayt";
            double v = bytes / 1024.0;
            int i = 0;
            // The i bound keeps the index inside units, so larger values keep growing in GB.
            while (v >= 1024 && i < units.Length - 1) { v /= 1024; i++; }
            return v.ToString("0.#") + " " + units[i];
        }

        /// <summary>
        /// On Unix, xdg-open is looked up on PATH. StartTests relies on this by putting a logging
        /// script of that name first on PATH.
        /// </summary>
        public static void OpenUrl(string url)
        {
            // Mono on Linux cannot shell-execute an address, so the desktop's opener is started.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
            else
                Process.Start(url);
        }
    }
}
