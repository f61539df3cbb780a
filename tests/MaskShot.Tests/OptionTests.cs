/*
 * Checks that the Option dialog saves its check boxes and position, that the toolbar reads the
 * same settings, and that the dialog restores both when it is reopened. It also checks that a
 * malformed option file switches every box on. Finally, it checks that licence keys are refused
 * and that no licence file is left behind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MaskShot.Tests
{
    public class OptionTests : IDisposable
    {
        /// <summary>
        /// The order of these names matches the property order used in the assertions below.
        /// </summary>
        private static readonly string[] Boxes = { "chkMouseCursor", "chkClipboard", "chkCapOpen", "chkShiftSD" };
        private ToolBar toolBar;

        public OptionTests()
        {
            Ui.Reset();
        }

        public void Dispose()
        {
            toolBar?.Close();
        }

        [Fact]
        public void OkSavesBoxesThatTheToolbarReadsAndTheDialogReopensAsLeft()
        {
            using (var option = new Option())
            {
                Ui.Run(() => option.ShowDialog(),
                    Ui.On<Option>(f =>
                    {
                        // Only these two are checked; the other two start unchecked because Reset
                        // removed any option file.
                        Ui.Get<CheckBox>(f, "chkMouseCursor").Checked = true;
                        Ui.Get<CheckBox>(f, "chkCapOpen").Checked = true;
                        f.Location = new Point(150, 120);
                        Ui.Click(f, "btnOK");
                    }),
                    Ui.Reply("設定を保存しました。"));
            }

            toolBar = Ui.StartToolBar();
            // LoadOption is private and is reached by reflection; it returns the OptionSettings
            // read from DAT/option.json.
            var read = (OptionSettings)Ui.Call(toolBar, "LoadOption");
            Assert.Equal(new[] { true, false, true, false }, new[] { read.IncludeMouseCursor, read.CopyToClipboard, read.OpenCaptureFolder, read.ShiftSDEnabled });

            using (var reopened = new Option())
            {
                Assert.Equal(new[] { true, false, true, false }, Array.ConvertAll(Boxes, b => Ui.Get<CheckBox>(reopened, b).Checked));
                // The position saved when the first dialog closed is applied to the new dialog.
                Assert.Equal(new Point(150, 120), reopened.Location);

                // A position file that cannot be written does not stop the dialog from closing.
                using (File.Open(Path.Combine(Ui.Dat, "position.json"), FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // FileShare.None holds position.json open, so the save during closing fails,
                    // and this call must still return without throwing.
                    Ui.Call(reopened, "OnFormClosing", new FormClosingEventArgs(CloseReason.UserClosing, false));
                }
            }
        }

        [Fact]
        public void MalformedOptionFileTurnsEveryBoxOn()
        {
            // Text that is not JSON makes the dialog fall back to every box checked.
            Ui.WriteDat("option.json", "{not json");
            using (var option = new Option())
            {
                Assert.All(Boxes, b => Assert.True(Ui.Get<CheckBox>(option, b).Checked));
            }
        }

        [Fact]
        public void LicenceKeysAreRefusedAndNothingIsStored()
        {
            using (var option = new Option())
            {
                // A typed key and a cancelled input (null) both get the invalid-key message, and
                // then the dialog is closed.
                Ui.Run(() => option.ShowDialog(),
                    Ui.On<Option>(f => Ui.Click(f, "btnLicense")),
                    Ui.Input("ABCD-1234-EFGH-5678"),
                    Ui.Reply("無効なライセンスキーです。"),
                    Ui.On<Option>(f => Ui.Click(f, "btnLicense")),
                    Ui.Input(null),
                    Ui.Reply("無効なライセンスキーです。"),
                    Ui.On<Option>(f => f.Close()));

                // The licence label still shows the not-authenticated text.
                Assert.Equal("認証されていません", Ui.Get<Label>(option, "lblLicense").Text);
            }
            string licenseFile = Path.Combine(Ui.Dat, "license.dat");
            Assert.False(File.Exists(licenseFile));

            // A key file written by hand does not pass either.
            Ui.WriteDat("license.dat", "ABCD-1234-EFGH-5678");
            // IsLicensed runs the stored text through ValidateLicenseKey, which refuses every key.
            Assert.False(LicenseHelper.IsLicensed());
        }
    }
}
