using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms share one display and one set of open forms, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleRio.KodlasmaDbf.Tests
{
    /// <summary>
    /// Drives the program's windows as a user would: buttons, Mono's file dialogs and message boxes.
    /// </summary>
    internal static class Ui
    {
        // The main window as Program starts it, shown.
        public static MainForm Open()
        {
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static IEnumerable<Control> All(Control root)
        {
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static void Click(Control root, string text)
        {
            All(root).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        // A key pressed while control has the focus, through Windows Forms' own key handling
        // (Mono's SendKeys needs an active window, which Xvfb without a window manager lacks).
        public static void Key(Control control, Keys key)
        {
            var message = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero); // WM_KEYDOWN
            typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { message });
        }

        // A character typed into control, as Windows Forms receives it (WM_CHAR).
        public static void Type(Control control, char c)
        {
            var message = Message.Create(control.Handle, 0x102, (IntPtr)c, IntPtr.Zero);
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { message });
        }

        // Runs answer on the next modal window (file dialog, message box, about box) once it opens.
        public static void OnDialog(Action<Form> answer)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == null) return;
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        // Types a path into Mono's file dialog and confirms it.
        public static void FileName(Form dialog, string path)
        {
            All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            Click(dialog, dialog.Text == "Open" ? "Open" : "Save");
        }

        // Clicks the button and returns what the message box that it opens says (Mono's message
        // box draws its text rather than holding it in a label), then closes the box.
        public static string MessageOf(Control root, string button)
        {
            string said = null;
            OnDialog(box =>
            {
                said = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                Click(box, "OK");
            });
            Click(root, button);
            return said;
        }
    }
}
