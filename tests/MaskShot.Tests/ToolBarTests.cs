/*
 * Runs the toolbar against files written in DAT and checks what it does. The tests cover its saved
 * position and screen capture with the selected pattern's masks. They also cover the errors when
 * no pattern or mask file is found, hiding to and restoring from the tray, and the Shift+S+D
 * hotkey. Key presses are sent with xdotool while the message loop is pumped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MaskShot.Tests
{
    public class ToolBarTests : IDisposable
    {
        private ToolBar toolBar;

        public ToolBarTests()
        {
            Ui.Reset();
        }

        public void Dispose()
        {
            toolBar?.Close();
        }

        [Fact]
        public void RestoresAndSavesItsPosition()
        {
            Ui.WriteDat("toolbar.json", "{\"X\":123,\"Y\":45}");
            toolBar = Ui.StartToolBar();
            Assert.Equal("MaskShot Ver1.00α", toolBar.Text);
            // Location comes from toolbar.json.
            Assert.Equal(new Point(123, 45), toolBar.Location);

            toolBar.Location = new Point(200, 100);
            // A position file that cannot be written does not stop the program from exiting.
            using (File.Open(Path.Combine(Ui.Dat, "toolbar.json"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The file is locked, so this save fails, and closing must still go on without
                // throwing.
                Ui.Call(toolBar, "OnFormClosing", new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
            }
            // With the lock released, closing writes the current position.
            toolBar.Close();
            Assert.Equal("{\"X\":200,\"Y\":100}", File.ReadAllText(Path.Combine(Ui.Dat, "toolbar.json")));
        }

        [Fact]
        public void CaptureSavesScreenWithSelectedPatternMasksTintedRed()
        {
            Ui.WriteDat("selected_pattern.json", "{\"Pattern\":\"p\"}");
            // mask01 belongs to another pattern, so the masks are chosen by PatternName and not by
            // file number.
            Ui.WriteDat("mask01.json", "{\"PatternName\":\"other\",\"Masks\":[{\"X\":0,\"Y\":600,\"Width\":100,\"Height\":100}]}");
            Ui.WriteDat("mask02.json", "{\"PatternName\":\"p\",\"Masks\":[{\"X\":700,\"Y\":550,\"Width\":100,\"Height\":80}]}");
            toolBar = Ui.StartToolBar();

            Ui.Run(() => Ui.Click(toolBar, "btnCap"), Ui.Reply("スクリーンショットを保存しました。"));

            // A capture from the button leaves the toolbar visible.
            Assert.True(toolBar.Visible);
            using (var shot = new Bitmap(Directory.GetFiles(Ui.Cap, "CAP_*.png").Single()))
            using (var screen = new Bitmap(1024, 768))
            {
                // The current screen is grabbed for comparison, on the assumption that it has not
                // changed since the capture.
                using (var g = Graphics.FromImage(screen)) g.CopyFromScreen(0, 0, 0, 0, screen.Size);

                // Red at alpha 128 over the screen pixel, inside the mask's corners only.
                foreach (var p in new[] { new Point(700, 550), new Point(799, 629) })
                {
                    Color under = screen.GetPixel(p.X, p.Y), masked = shot.GetPixel(p.X, p.Y);
                    // Red at alpha 128 gives R = 128 + under*127/255 and G = under*127/255; for
                    // example G 200 becomes 99, with ±3 allowed for rounding.
                    Assert.InRange(masked.R, 128 + under.R * 127 / 255 - 3, 128 + under.R * 127 / 255 + 3);
                    Assert.InRange(masked.G, under.G * 127 / 255 - 3, under.G * 127 / 255 + 3);
                }
                // The mask covers x 700 to 799 and y 550 to 629, so these points lie just outside
                // it, inside the other pattern's mask, and elsewhere; all must be unchanged.
                foreach (var p in new[] { new Point(699, 550), new Point(800, 630), new Point(50, 650), new Point(900, 300) })
                {
                    Assert.Equal(screen.GetPixel(p.X, p.Y), shot.GetPixel(p.X, p.Y));
                }
            }
        }

        [Theory]
        [InlineData(null, "マスクパターンが見つかりません。")]
        [InlineData("{\"Pattern\":\"missing\"}", "マスクデータが見つかりません。")]
        public void CaptureWithoutPatternOrMaskFileReportsItAndSavesNothing(string selected, string message)
        {
            // With null there is no selection file; with "missing", no mask file has that
            // PatternName.
            if (selected != null) Ui.WriteDat("selected_pattern.json", selected);
            Ui.WriteDat("mask01.json", "{\"PatternName\":\"p\",\"Masks\":[]}");
            toolBar = Ui.StartToolBar();

            Ui.Run(() => Ui.Click(toolBar, "btnCap"), Ui.Reply(message, DialogResult.OK));

            // Neither error creates the CAP folder.
            Assert.False(Directory.Exists(Ui.Cap));
            Assert.True(toolBar.Visible);
        }

        [Fact]
        public void TrayMenuShowsToolbarAgain()
        {
            toolBar = Ui.StartToolBar();
            // The close button hides the toolbar and shows the tray icon instead of exiting.
            Ui.Click(toolBar, "btnClose");
            var trayIcon = Ui.Get<NotifyIcon>(toolBar, "trayIcon");
            Assert.False(toolBar.Visible);
            Assert.True(trayIcon.Visible);

            trayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "再表示").PerformClick();

            Assert.True(toolBar.Visible);
            // Restoring from the tray puts the toolbar back on top and hides the icon.
            Assert.True(toolBar.TopMost);
            Assert.False(trayIcon.Visible);
        }

        [Fact]
        public void ShiftSDCapturesOnlyFromTrayWithOptionOn()
        {
            Ui.WriteDat("selected_pattern.json", "{\"Pattern\":\"p\"}");
            Ui.WriteDat("mask01.json", "{\"PatternName\":\"p\",\"Masks\":[]}");
            Ui.WriteDat("option.json", "{\"ShiftSDEnabled\":true}");
            toolBar = Ui.StartToolBar();
            // The toolbar is visible, so this press captures nothing even with the option on.
            PressShiftSD();

            Ui.Click(toolBar, "btnClose");
            // The option file is changed while the toolbar runs, so the setting is read after
            // startup.
            Ui.WriteDat("option.json", "{\"ShiftSDEnabled\":false}");
            PressShiftSD();
            Assert.False(Directory.Exists(Ui.Cap));

            Ui.WriteDat("option.json", "{\"ShiftSDEnabled\":true}");
            Ui.Run(PressShiftSD, Ui.Reply("スクリーンショットを保存しました。"));
            // Only the press with the toolbar in the tray and the option on saved a capture.
            Assert.Single(Directory.GetFiles(Ui.Cap, "CAP_*.png"));
            Assert.False(toolBar.Visible);
        }

        private static void PressShiftSD()
        {
            // Held for a second, far longer than the watcher's 50 ms poll, with messages pumped;
            // then released in reverse order.
            Ui.Xdotool("keydown shift s d");
            Ui.Pump(1000);
            Ui.Xdotool("keyup d s shift");
            Ui.Pump(200);
        }
    }
}
