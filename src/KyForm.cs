using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObleRio
{
    public class KyForm : Form
    {
        /// <summary>
        /// Fill-docked content area with 12px padding where subclasses place their controls.
        /// </summary>
        protected readonly Panel Body;
        /// <summary>
        /// Already holds the about button; subclasses can add their own header buttons here.
        /// </summary>
        protected readonly FlowLayoutPanel HeaderButtons;
        private readonly Label _status;
        private readonly string _title;
        private readonly string _subtitle;
        private readonly string _aboutText;
        /// <summary>
        /// Window to capture in screenshot mode; ShowCentered sets it, and when null the form
        /// captures itself.
        /// </summary>
        protected Form ShotTarget;

        // DWMWA_EXTENDED_FRAME_BOUNDS
        private const int ExtendedFrameBounds = 9;

        /// <summary>
        /// Used only in screenshot mode; a return of 0 means the frame rectangle was filled.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT rect, int size);

        public KyForm(string title, string subtitle, string aboutText)
        {
            _title = title;
            _subtitle = subtitle;
            _aboutText = aboutText;
            Text = title + " – ObleRio";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Ky.Back;
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(900, 600);
            Size = new Size(1200, 780);

            var header = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
            var mark = new PictureBox { Image = Ky.Mark, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48), Location = new Point(14, 10), Cursor = Cursors.Hand };
            mark.Click += (s, e) => ShowAbout();
            var titleLabel = new Label { Text = title, Font = Ky.TitleFont, ForeColor = Ky.Dark, AutoSize = true, Location = new Point(70, 9) };
            var subtitleLabel = new Label { Text = subtitle, Font = Ky.SubFont, ForeColor = Ky.Gray, AutoSize = true, Location = new Point(72, 40) };
            HeaderButtons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Padding = new Padding(0, 18, 12, 0), BackColor = Color.White };
            HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında", false, (s, e) => ShowAbout()));
            // HeaderButtons is docked right; the mark and labels use fixed locations from the left
            // edge.
            header.Controls.AddRange(new Control[] { HeaderButtons, mark, titleLabel, subtitleLabel });

            var stripe = new Panel { Dock = DockStyle.Top, Height = 4 };
            stripe.Paint += (s, e) =>
            {
                // The stripe is split at 62% of its width: at 1000px that is 620px red and 380px
                // yellow.
                int split = stripe.Width * 62 / 100;
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, split, 4);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, split, 0, stripe.Width - split, 4);
            };
            // The split depends on width, so the stripe is repainted whenever its size changes.
            stripe.Resize += (s, e) => stripe.Invalidate();

            var footer = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Ky.Dark };
            _status = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0), Text = "Hazırdır" };
            var link = new LinkLabel { Dock = DockStyle.Right, AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 6, 10, 0), Text = "ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · oblerio.example", LinkColor = Ky.Yellow, ActiveLinkColor = Color.White, LinkBehavior = LinkBehavior.HoverUnderline };
            // Only the trailing site name is clickable, not the whole footer text.
            link.LinkArea = new LinkArea(link.Text.Length - "oblerio.example".Length, "oblerio.example".Length);
            link.LinkClicked += (s, e) => Ky.OpenUrl("https://oblerio.example");
            footer.Controls.Add(_status);
            footer.Controls.Add(link);

            Body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = Ky.Back };
            // WinForms docks from the last-added control backwards, so footer and header claim
            // their edges first, the stripe sits under the header, and Body fills what remains.
            Controls.Add(Body);
            Controls.Add(stripe);
            Controls.Add(header);
            Controls.Add(footer);

            // KeyPreview lets the form see F1 before the focused child control does.
            KeyPreview = true;
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.F1)
                {
                    ShowAbout();
                    e.Handled = true;
                }
            };

            // --kyshot=<fayl> ilə pəncərənin şəklini çəkib çıxır
            var shot = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("--kyshot="));
            if (shot != null)
            {
                bool about = Environment.GetCommandLineArgs().Contains("--kyabout");
                Shown += async (s, e) =>
                {
                    // The delays give the window time to lay out and paint before and after
                    // preparation.
                    await Task.Delay(1500);
                    // Any failure during preparation is ignored, so a capture is still taken.
                    try { await PrepareShotAsync(); } catch { }
                    await Task.Delay(1500);
                    Form target = ShotTarget ?? this;
                    if (about)
                    {
                        var aboutForm = new KyAbout(_title, _subtitle, _aboutText) { StartPosition = FormStartPosition.CenterParent };
                        aboutForm.Show(this);
                        target = aboutForm;
                        await Task.Delay(800);
                    }
                    // TopMost and Activate keep other windows off the screen area that
                    // CopyFromScreen reads.
                    target.TopMost = true;
                    target.Activate();
                    target.Refresh();
                    await Task.Delay(600);
                    var bounds = target.Bounds;
                    // Bounds can include invisible resize borders, so the DWM frame rectangle is
                    // used when the call succeeds; otherwise Bounds stays.
                    if (DwmGetWindowAttribute(target.Handle, ExtendedFrameBounds, out RECT frame, Marshal.SizeOf(typeof(RECT))) == 0)
                        bounds = Rectangle.FromLTRB(frame.L, frame.T, frame.R, frame.B);
                    using (var bmp = new Bitmap(bounds.Width, bounds.Height))
                    {
                        using (var g = Graphics.FromImage(bmp))
                            g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                        // The output path is whatever follows the prefix in the argument.
                        bmp.Save(shot.Substring("--kyshot=".Length), ImageFormat.Png);
                    }
                    // The app quits after one capture.
                    Application.Exit();
                };
            }
        }

        /// <summary>
        /// Override to put the window into the state to capture; the default does nothing.
        /// </summary>
        protected virtual void PrepareShot()
        {
        }

        /// <summary>
        /// By default this calls PrepareShot, so a subclass can override either method.
        /// </summary>
        protected virtual Task PrepareShotAsync()
        {
            PrepareShot();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows f as an owned modeless window and centres it after Show, when its size is final: a
        /// 1200x780 owner at (100,50) and a 400x300 child puts the child at (500,290).
        /// </summary>
        protected void ShowCentered(Form f)
        {
            f.StartPosition = FormStartPosition.Manual;
            f.Show(this);
            f.Location = new Point(Left + (Width - f.Width) / 2, Top + (Height - f.Height) / 2);
            // Makes this window the one screenshot mode captures.
            ShotTarget = f;
        }

        public string Status
        {
            get { return _status.Text; }
            // Refresh repaints at once, so the text appears even while the UI thread stays busy.
            set { _status.Text = value; _status.Refresh(); }
        }

        public void ShowAbout()
        {
            // Modal; the dialog is disposed when it closes.
            using (var a = new KyAbout(_title, _subtitle, _aboutText))
                a.ShowDialog(this);
        }

        /// <summary>
        /// Field order left, top, right, bottom matches the native rectangle layout the DWM call
        /// fills.
        /// </summary>
        private struct RECT
        {
            public int L;
            public int T;
            public int R;
            public int B;
        }
    }

    public class KyAbout : Form
    {
        public KyAbout(string app, string subtitle, string aboutApp)
        {
            // A MaximumSize height of 0 leaves height free, so each label wraps at the given width
            // and grows downward.
            Label MakeLabel(string text, Font font, Color color, int width, Padding margin) =>
                new Label { Text = text, Font = font, ForeColor = color, AutoSize = true, MaximumSize = new Size(width, 0), Margin = margin };

            Text = "ObleRio haqqında";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Dpi;
            // The dialog sizes itself to its content; main starts at (20,20) to match the 20px
            // padding.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);

            var main = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(20, 20) };
            var top = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
            var logo = new PictureBox { Image = Ky.Logo, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(200, 200), Margin = new Padding(0, 0, 16, 0) };
            var texts = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0) };
            texts.Controls.Add(MakeLabel(app, Ky.TitleFont, Ky.Dark, 424, new Padding(0, 4, 0, 2)));
            texts.Controls.Add(MakeLabel("Versiya " + Ky.Version + " · pulsuz tətbiq", Ky.SubFont, Ky.Gray, 424, new Padding(2, 0, 0, 10)));
            texts.Controls.Add(MakeLabel(aboutApp, Ky.UiFont, Ky.Dark, 424, new Padding(2, 0, 0, 0)));
            top.Controls.Add(logo, 0, 0);
            top.Controls.Add(texts, 1, 0);
            main.Controls.Add(top);

            var sep = new Panel { Size = new Size(640, 3), Margin = new Padding(0, 14, 0, 10) };
            sep.Paint += (s, e) =>
            {
                // Same 62% split as the window stripe: at 640px, red covers 396px.
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, sep.Width * 62 / 100, 3);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, sep.Width * 62 / 100, 0, sep.Width, 3);
            };
            main.Controls.Add(sep);
            main.Controls.Add(MakeLabel("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", Ky.UiBold, Ky.Red, 640, new Padding(0, 0, 0, 6)));
            main.Controls.Add(MakeLabel("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            main.Controls.Add(MakeLabel("oblerio.example saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            main.Controls.Add(MakeLabel("Sayt: oblerio.example   ·   Telefon: +994 00 000 00 00", Ky.UiFont, Ky.Gray, 640, new Padding(0, 0, 0, 12)));

            // Right-to-left flow puts Close, added first, at the right edge with the site button
            // to its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Size = new Size(640, 40), Margin = new Padding(0) };
            var close = Ky.Btn("Bağla", false, (s, e) => Close());
            var site = Ky.Btn("oblerio.example saytına keç", true, (s, e) => Ky.OpenUrl("https://oblerio.example"));
            buttons.Controls.Add(close);
            buttons.Controls.Add(site);
            main.Controls.Add(buttons);
            // Close is both accept and cancel button, so Enter and Esc both close the dialog.
            AcceptButton = close;
            CancelButton = close;
            Controls.Add(main);
        }
    }
}
