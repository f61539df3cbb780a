/*
 * Runs a small always-on-top toolbar that captures the primary screen, covers the rectangles of
 * the selected mask pattern, saves the result as a PNG under CAP and, depending on the options,
 * copies it to the clipboard and opens that folder. The other buttons open the mask editor on a
 * fresh capture or the options dialog, and the close button hides the form behind a tray icon.
 * Settings live in JSON files in DAT beside the executable and are re-read on every use. While the
 * form sits in the tray, a global key watcher can start a capture without showing the form again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;
using System.Threading;

namespace MaskShot
{
    public partial class ToolBar : Form
    {
        /// <summary>
        /// Hidden until the close button sends the form to the tray. It is disposed in
        /// OnFormClosing.
        /// </summary>
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        /// <summary>
        /// Started at the end of the constructor and disposed in OnFormClosing. Its handler runs a
        /// capture only while the form is in the tray.
        /// </summary>
        private GlobalKeyWatcher keyWatcher;
        /// <summary>
        /// Set by btnClose_Click and cleared by both restore paths. Together with Visible, it
        /// decides whether the hotkey may capture.
        /// </summary>
        private bool isInTray = false;

        public ToolBar()
        {
            InitializeComponent();

            // ▼ マルチモニタ警告
            if (Screen.AllScreens.Length > 1)
            {
                MessageBox.Show(
                    "現在、複数モニタが接続されています。\n本ツールでは、プライマリモニタ（タスクバーがある画面）のみを対象にスクリーンショットを取得します。",
                    "マルチモニタ環境での制限",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }

            // Sets the outer window size, including the border, which replaces the client size
            // from InitializeComponent.
            this.Size = new Size(188, 80);  // ボタン4個分のサイズに変更
            this.TopMost = true;

            // Runs after InitializeComponent so a saved location overrides the designer layout.
            LoadWindowPosition();

            // トレイ用メニュー作成
            trayMenu = new ContextMenuStrip();
            // Restores from the tray. TopMost and activation are applied again after Show, and
            // clearing isInTray turns the hotkey capture off.
            trayMenu.Items.Add("再表示", null, (s, e) =>
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
                this.TopMost = true;            // ★ これが重要！
                this.BringToFront();            // 念のため
                this.Activate();
                trayIcon.Visible = false;
                isInTray = false;
            });

            trayMenu.Items.Add("終了", null, (s, e) =>
            {
                // Exiting closes the open form, so OnFormClosing still saves the position and
                // disposes the watcher and icon.
                Application.Exit();
            });

            trayIcon = new NotifyIcon
            {
                Text = "MaskShot 常駐中",
                Icon = this.Icon,
                ContextMenuStrip = trayMenu,
                Visible = false
            };
            
            // Does the same as the restore menu item, except that it leaves WindowState unchanged.
            trayIcon.DoubleClick += (s, e) =>
            {
                this.Show();
                this.TopMost = true; // 念のため
                this.BringToFront();
                this.Activate();
                trayIcon.Visible = false;
                isInTray = false;
            };

            // ボタンイベント
            btnCap.Click += (s, e) => btnCap_Click(s, e, true); // ✅ 通常クリック時
            btnEdit.Click += btnEdit_Click;
            btnOption.Click += btnOption_Click;
            btnClose.Click += btnClose_Click;

            keyWatcher = new GlobalKeyWatcher();
            keyWatcher.OnShiftSDPressed += () =>
            {
                // ★ フォームが表示中なら常駐時でも何もしない
                if (this.Visible) return;

                if (isInTray)
                {
                    // Options are read again on each key press. A missing or unreadable
                    // option.json leaves the hotkey inert.
                    var option = LoadOption();
                    if (option?.ShiftSDEnabled == true)
                    {
                        // Invoke runs the capture on the form's UI thread. Passing false keeps the
                        // form hidden in the tray afterwards.
                        this.Invoke(new MethodInvoker(() => btnCap_Click(null, EventArgs.Empty, false)));
                    }
                }
            };
            keyWatcher.Start();
        }

        /// <summary>
        /// Works in this order: hide, wait, resolve the pattern, find its mask file, capture, draw
        /// the masks, save, then copy to the clipboard or dispose. Any exception in these steps is
        /// reported in a message box. The finally block still re-shows the form when shouldRestore
        /// is true.
        /// </summary>
        private void btnCap_Click(object sender, EventArgs e, bool shouldRestore = true)
        {
            try
            {
                // The pauses total 400 ms, so the pressed button and then the whole toolbar are
                // gone from the screen before CopyFromScreen runs.
                Application.DoEvents(); // ボタン描画終了を待つ
                System.Threading.Thread.Sleep(100); // 念のためクリック描画消しを保証

                this.Hide();
                Application.DoEvents(); // ウィンドウ非表示が反映されるまで待つ
                System.Threading.Thread.Sleep(300); // UIが背景を再描画するまで待つ
                OptionHelper.SuppressIMEIndicator();

                // An empty result covers a missing file, bad JSON and a missing key alike.
                string patternName = LoadSelectedPatternName();

                if (string.IsNullOrWhiteSpace(patternName))
                {
                    MessageBox.Show("マスクパターンが見つかりません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (shouldRestore) this.Show();
                    return;
                }

                // Null means none of mask01 to mask99 carries this pattern name.
                string maskPath = GetMaskFilePathByPatternName(patternName);
                if (maskPath == null)
                {
                    MessageBox.Show("マスクデータが見つかりません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (shouldRestore) this.Show();
                    return;
                }

                bool includeCursor = IsMouseCursorEnabled();
                Bitmap screen = CaptureScreen(includeCursor);
                var json = File.ReadAllText(maskPath);
                // A JSON null yields no MaskData, and the screenshot is then saved unmasked.
                // Malformed JSON throws and ends in the catch block below.
                var loaded = JsonSerializer.Deserialize<MaskData>(json);

                if (loaded != null)
                {
                    using (Graphics g = Graphics.FromImage(screen))
                    {
                        if (LicenseHelper.IsLicensed())
                        {
                            // picMask.Image を取得（未ロードなら 1x1 の空 Bitmap）
                            Image tile = picMask.Image ?? new Bitmap(1, 1);

                            // 各マスク領域にマスク画像を描画する
                            foreach (var mask in loaded.Masks)
                            {
                                // Coordinates are bitmap pixels relative to the primary screen's
                                // origin. For example, a mask with X=100, Y=50, Width=200 and
                                // Height=40 stretches the 32x32 tile to 200x40 at (100,50).
                                Rectangle r = new Rectangle(mask.X, mask.Y, mask.Width, mask.Height);
                                g.DrawImage(tile, r);
                            }
                        }
                        else
                        {
                            // 未登録時は赤透過で塗る
                            using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.Red)))
                            {
                                foreach (var mask in loaded.Masks)
                                {
                                    Rectangle r = new Rectangle(mask.X, mask.Y, mask.Width, mask.Height);
                                    // Alpha 128 is about half opacity, so the covered content
                                    // stays partly readable.
                                    g.FillRectangle(brush, r);
                                }
                            }
                        }
                    }
                }

                string basePath = Path.Combine(Application.StartupPath, "CAP");
                Directory.CreateDirectory(basePath);
                // The name has one-second resolution in yyyyMMdd_HHmmss form, and the CAP folder
                // is created on first use.
                string filePath = Path.Combine(basePath, $"CAP_{DateTime.Now:yyyyMMdd_HHmmss}.png");
                screen.Save(filePath);

                if (IsCopyToClipboardEnabled())
                {
                    Clipboard.SetImage(screen);
                }
                else
                {
                    // Only a bitmap left off the clipboard is disposed here: Mono's clipboard
                    // keeps the bitmap itself and reads it only when another program pastes.
                    screen.Dispose();
                }

                MessageBox.Show("スクリーンショットを保存しました。", "保存完了", MessageBoxButtons.OK, MessageBoxIcon.Information);

                if (IsOpenCaptureFolderEnabled())
                {
                    // The quotes keep a startup path that contains spaces as a single argument.
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + basePath + "\"");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("エラー: " + ex.Message, "実行中にエラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (shouldRestore)
                {
                    this.Show(); // ✅ 通常クリック時のみ表示
                }
            }
        }

        /// <summary>
        /// Only Screen.PrimaryScreen is copied, into a bitmap the caller must dispose. The cursor
        /// step draws the default arrow, not the cursor's current shape. It subtracts the screen
        /// origin, so with bounds at (0,0) a cursor at (500,300) lands at pixel (500,300).
        /// </summary>
        private Bitmap CaptureScreen(bool includeCursor = false)
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            Bitmap bmp = new Bitmap(bounds.Width, bounds.Height);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);

                if (includeCursor)
                {
                    Point cursorPos = Cursor.Position;
                    if (bounds.Contains(cursorPos))
                    {
                        Cursors.Default.Draw(g, new Rectangle(
                            cursorPos.X - bounds.X,
                            cursorPos.Y - bounds.Y,
                            Cursors.Default.Size.Width,
                            Cursors.Default.Size.Height
                        ));
                    }
                }
            }

            return bmp;
        }

        /// <summary>
        /// Each of these three checks reads option.json again. A missing file, bad JSON or a false
        /// value all give false.
        /// </summary>
        private bool IsCopyToClipboardEnabled()
        {
            return LoadOption()?.CopyToClipboard == true;
        }

        private bool IsMouseCursorEnabled()
        {
            return LoadOption()?.IncludeMouseCursor == true;
        }

        private bool IsOpenCaptureFolderEnabled()
        {
            return LoadOption()?.OpenCaptureFolder == true;
        }

        /// <summary>
        /// Returns null when the file is absent or cannot be read or parsed, so callers treat each
        /// option as off.
        /// </summary>
        private OptionSettings LoadOption()
        {
            string path = Path.Combine(Application.StartupPath, "DAT", "option.json");
            if (!File.Exists(path)) return null;

            try
            {
                string json = File.ReadAllText(path);
                return JsonSerializer.Deserialize<OptionSettings>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Scans mask01.json to mask99.json in order, for example i=7 gives mask07.json, and
        /// returns the first name match. The == comparison is ordinal and case-sensitive. Missing
        /// or unparsable files are skipped.
        /// </summary>
        private string GetMaskFilePathByPatternName(string patternName)
        {
            string folder = Path.Combine(Application.StartupPath, "DAT");

            for (int i = 1; i <= 99; i++)
            {
                string path = Path.Combine(folder, $"mask{i:D2}.json");
                if (!File.Exists(path)) continue;

                try
                {
                    string json = File.ReadAllText(path);
                    var data = JsonSerializer.Deserialize<MaskData>(json);
                    if (data?.PatternName == patternName)
                    {
                        return path;
                    }
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Expects an object with a "Pattern" key. It returns an empty string for a missing file, a
        /// parse error, a null object or a missing key.
        /// </summary>
        private string LoadSelectedPatternName()
        {
            string path = Path.Combine(Application.StartupPath, "DAT", "selected_pattern.json");

            if (File.Exists(path))
            {
                try
                {
                    string json = File.ReadAllText(path);
                    var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                    return dict != null && dict.TryGetValue("Pattern", out string val) ? val : "";
                }
                catch { }
            }

            return "";
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            this.Hide(); // マスク編集中は非表示

            Application.DoEvents();
            Thread.Sleep(200); // ボタン反応描画を完全に消す（任意調整）

            // Captured after hiding, so the editor gets the screen without the toolbar. The shot
            // is disposed only after the modal editor closes.
            using (var shot = CaptureScreen(IsMouseCursorEnabled()))
            using (var editor = new MaskEdit(shot))
            {
                editor.ShowDialog(this);
                this.Show();
            }
        }

        private void btnOption_Click(object sender, EventArgs e)
        {
            this.Hide();

            // Changes made in the dialog apply at the next use, because every setting is re-read
            // from disk.
            using (var optionForm = new Option())
            {
                optionForm.ShowDialog(this);
                this.Show();
            }
        }

        /// <summary>
        /// Does not close the form. The window keeps running, and the hotkey becomes active.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // ツールは非表示にしつつ、トレイアイコンを表示
            this.Hide();
            trayIcon.Visible = true;
            isInTray = true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Saves before disposing, while Location still holds the current window position.
            SaveWindowPosition();
            keyWatcher?.Dispose();      // ← ここで明示的に破棄
            trayIcon?.Dispose();        // ← 通知アイコンも破棄

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Writes the top-left corner as X and Y properties to DAT/toolbar.json, which
        /// LoadWindowPosition reads on the next start.
        /// </summary>
        private void SaveWindowPosition()
        {
            var pos = new WindowPosition
            {
                X = this.Location.X,
                Y = this.Location.Y
            };

            string folder = Path.Combine(Application.StartupPath, "DAT");
            // A position that cannot be written (read-only folder, locked file) is dropped, so the
            // program still exits.
            try
            {
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, "toolbar.json");

                File.WriteAllText(path, JsonSerializer.Serialize(pos));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Any read or parse failure is ignored, which leaves the designer's Location.
        /// </summary>
        private void LoadWindowPosition()
        {
            string path = Path.Combine(Application.StartupPath, "DAT", "toolbar.json");
            if (File.Exists(path))
            {
                try
                {
                    var json = File.ReadAllText(path);
                    var pos = JsonSerializer.Deserialize<WindowPosition>(json);
                    if (pos != null)
                    {
                        this.StartPosition = FormStartPosition.Manual;
                        this.Location = new Point(pos.X, pos.Y);
                    }
                }
                catch { }
            }
        }
    }
}
