/*
 * Runs the built program as a separate mono process in screenshot mode, then checks that it exits
 * with code 0 within a minute and writes a PNG. The main window must be exactly 1200×780, and the
 * about box must be larger than 640×200 but smaller than the main window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace ObleRio.KodlasmaDbf.Tests
{
    public class ShotTests
    {
        // The built program beside the tests (not xunit's shadow copy, which lacks libdwmapi.so).
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KodlasmaDbf.exe");

        // Runs the program in screenshot mode on the tests' display; returns the PNG's size.
        private static Size Shot(string extra)
        {
            // GetTempFileName creates an empty file, which the program overwrites.
            string png = Path.GetTempFileName();
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\" --kyshot=" + png + extra) { UseShellExecute = false };
            using (var program = Process.Start(start))
            {
                Assert.True(program.WaitForExit(60000), "the screenshot mode did not exit");
                Assert.Equal(0, program.ExitCode);
            }
            Size size;
            // Image.FromFile keeps the file open until disposed, so the delete comes after the
            // using block.
            using (var image = Image.FromFile(png))
            {
                Assert.Equal(ImageFormat.Png, image.RawFormat);
                size = image.Size;
            }
            File.Delete(png);
            return size;
        }

        [Fact]
        public void KyshotSavesTheMainWindowAndExits()
        {
            Assert.Equal(new Size(1200, 780), Shot(""));
        }

        [Fact]
        public void KyshotWithKyaboutSavesTheAboutBox()
        {
            var size = Shot(" --kyabout");
            // Both ranges exclude the main window's own size.
            Assert.InRange(size.Width, 641, 1199);
            Assert.InRange(size.Height, 201, 779);
        }
    }
}
