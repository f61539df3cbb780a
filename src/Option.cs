/*
 * Options dialog that fills its checkboxes from DAT/option.json and its screen position from
 * DAT/position.json when constructed. Clicking OK writes the checkboxes back and closes the
 * dialog, and the position is saved on every close. License status comes from LicenseHelper. It is
 * read at construction and again at Load, where the auth button is also enabled or disabled; that
 * button prompts for a key and stores it when LicenseHelper accepts it.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;

namespace MaskShot
{
    public class Option : Form
    {
        private System.ComponentModel.IContainer? components = null;
        private CheckBox chkClipboard = null!;
        private CheckBox chkMouseCursor = null!;
        private CheckBox chkCapOpen = null!;
        private PictureBox picImage = null!;
        private Button btnOK = null!;
        private CheckBox chkShiftSD = null!;
        private GroupBox grpLicense = null!;
        private Label lblLicense = null!;
        private Button btnLicense = null!;

        /// <summary>
        /// Both files sit in DAT next to the executable, the same folder the mask editor writes to.
        /// </summary>
        private readonly string configPath = Path.Combine(Application.StartupPath, "DAT", "option.json");
        private readonly string positionPath = Path.Combine(Application.StartupPath, "DAT", "position.json");

        public Option()
        {
            InitializeComponent();
            // InitializeComponent must run first because these calls set checkboxes and Location.
            // With no option.json, every checkbox keeps the designer default of unchecked.
            LoadSettings();
            LoadWindowPosition();

            // Set here and again in Option_Load; only Option_Load changes the button's state.
            lblLicense.Text = LicenseHelper.IsLicensed() ? "認証済み" : "認証されていません";

            this.Load += Option_Load;
            btnOK.Click += btnOK_Click;
        }

        private void Option_Load(object? sender, EventArgs e)
        {
            if (LicenseHelper.IsLicensed())
            {
                lblLicense.Text = "認証済み";
                // btnLicense_Click updates only the label, so after a key is accepted the button
                // is disabled the next time the dialog loads.
                btnLicense.Enabled = false;
            }
            else
            {
                lblLicense.Text = "認証されていません";
                btnLicense.Enabled = true;
            }
        }

        private void btnOK_Click(object? sender, EventArgs e)
        {
            // chkCapOpen feeds both SelectMaskOnCapture and OpenCaptureFolder, so the two are
            // always saved with the same value.
            var settings = new OptionSettings
            {
                IncludeMouseCursor = chkMouseCursor.Checked,
                SelectMaskOnCapture = chkCapOpen.Checked,
                CopyToClipboard = chkClipboard.Checked,
                ShiftSDEnabled = chkShiftSD.Checked,
                OpenCaptureFolder = chkCapOpen.Checked
            };

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
                string json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(configPath, json);

                System.Windows.Forms.MessageBox.Show("設定を保存しました。", "保存完了", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"設定の保存中にエラーが発生しました:\n{ex.Message}", "保存エラー", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            // Closes whether or not the write succeeded; closing runs OnFormClosing, which saves
            // the window position.
            this.Close();
        }

        private void LoadSettings()
        {
            if (!File.Exists(configPath)) return;

            try
            {
                string json = File.ReadAllText(configPath);
                var settings = JsonSerializer.Deserialize<OptionSettings>(json);
                if (settings != null)
                {
                    chkMouseCursor.Checked = settings.IncludeMouseCursor;
                    // Checked if either stored flag is true, matching btnOK_Click, which writes
                    // both flags from this one box.
                    chkCapOpen.Checked = settings.SelectMaskOnCapture || settings.OpenCaptureFolder;
                    chkClipboard.Checked = settings.CopyToClipboard;
                    chkShiftSD.Checked = settings.ShiftSDEnabled;
                }
            }
            catch
            {
                // Any read or parse failure checks all four boxes, whereas a missing file leaves
                // them all unchecked.
                chkMouseCursor.Checked = true;
                chkCapOpen.Checked = true;
                chkClipboard.Checked = true;
                chkShiftSD.Checked = true;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Runs on every close path, including OK and the title bar close button.
            SaveWindowPosition();
            base.OnFormClosing(e);
        }

        private void SaveWindowPosition()
        {
            var pos = new WindowPosition { X = this.Location.X, Y = this.Location.Y };
            // A position that cannot be written (read-only folder, locked file) is dropped, so the
            // dialog still closes.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(positionPath)!);
                File.WriteAllText(positionPath, JsonSerializer.Serialize(pos));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        private void LoadWindowPosition()
        {
            // With no file or an unreadable one, the designer's Manual start position and default
            // Location stay in effect.
            if (!File.Exists(positionPath)) return;

            try
            {
                var pos = JsonSerializer.Deserialize<WindowPosition>(File.ReadAllText(positionPath));
                if (pos != null)
                {
                    // Manual makes Windows use the stored Location instead of choosing a place for
                    // the dialog.
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = new System.Drawing.Point(pos.X, pos.Y);
                }
            }
            catch { }
        }

        private void btnLicense_Click(object? sender, EventArgs e)
        {
            string inputKey = Microsoft.VisualBasic.Interaction.InputBox("ライセンスキーを入力してください：", "ライセンス認証", "", -1, -1);

            // The key is stored only when ValidateLicenseKey accepts it; a cancelled prompt passes
            // an empty string to the check.
            if (LicenseHelper.ValidateLicenseKey(inputKey))
            {
                LicenseHelper.SaveLicense(inputKey);
                lblLicense.Text = "認証済み";
                System.Windows.Forms.MessageBox.Show("ライセンス認証に成功しました。", "認証成功", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("無効なライセンスキーです。", "認証失敗", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            chkMouseCursor = new CheckBox();
            chkCapOpen = new CheckBox();
            btnOK = new Button();
            picImage = new PictureBox();
            chkClipboard = new CheckBox();
            chkShiftSD = new CheckBox();
            grpLicense = new GroupBox();
            btnLicense = new Button();
            lblLicense = new Label();
            ((System.ComponentModel.ISupportInitialize)picImage).BeginInit();
            grpLicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkMouseCursor
            // 
            chkMouseCursor.AutoSize = true;
            chkMouseCursor.Location = new System.Drawing.Point(128, 12);
            chkMouseCursor.Name = "chkMouseCursor";
            chkMouseCursor.Size = new System.Drawing.Size(182, 19);
            chkMouseCursor.TabIndex = 0;
            chkMouseCursor.Text = "キャプチャにマウスカーソルを入れる";
            chkMouseCursor.UseVisualStyleBackColor = true;
            // 
            // chkCapOpen
            // 
            chkCapOpen.AutoSize = true;
            chkCapOpen.Location = new System.Drawing.Point(128, 61);
            chkCapOpen.Name = "chkCapOpen";
            chkCapOpen.Size = new System.Drawing.Size(153, 19);
            chkCapOpen.TabIndex = 1;
            chkCapOpen.Text = "キャプチャ時にフォルダを開く";
            chkCapOpen.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            btnOK.Location = new System.Drawing.Point(184, 210);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(69, 25);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // picImage
            // 
            picImage.Image = MaskShot.Properties.Resources.communication;
            picImage.Location = new System.Drawing.Point(12, 11);
            picImage.Name = "picImage";
            picImage.Size = new System.Drawing.Size(92, 225);
            picImage.TabIndex = 3;
            picImage.TabStop = false;
            // 
            // chkClipboard
            // 
            chkClipboard.AutoSize = true;
            chkClipboard.Location = new System.Drawing.Point(128, 36);
            chkClipboard.Name = "chkClipboard";
            chkClipboard.Size = new System.Drawing.Size(183, 19);
            chkClipboard.TabIndex = 4;
            chkClipboard.Text = "キャプチャ後にクリップボードに保存";
            chkClipboard.UseVisualStyleBackColor = true;
            // 
            // chkShiftSD
            // 
            chkShiftSD.AutoSize = true;
            chkShiftSD.Location = new System.Drawing.Point(128, 98);
            chkShiftSD.Name = "chkShiftSD";
            chkShiftSD.Size = new System.Drawing.Size(192, 19);
            chkShiftSD.TabIndex = 5;
            chkShiftSD.Text = "常駐時にShift+SDでスクショを撮る";
            chkShiftSD.UseVisualStyleBackColor = true;
            // 
            // grpLicense
            // 
            grpLicense.Controls.Add(lblLicense);
            grpLicense.Controls.Add(btnLicense);
            grpLicense.Location = new System.Drawing.Point(128, 137);
            grpLicense.Name = "grpLicense";
            grpLicense.Size = new System.Drawing.Size(199, 56);
            grpLicense.TabIndex = 6;
            grpLicense.TabStop = false;
            grpLicense.Text = "ライセンス認証";
            // 
            // btnLicense
            // 
            btnLicense.Location = new System.Drawing.Point(150, 17);
            btnLicense.Name = "btnLicense";
            btnLicense.Size = new System.Drawing.Size(43, 28);
            btnLicense.TabIndex = 0;
            btnLicense.Text = "認証";
            btnLicense.UseVisualStyleBackColor = true;
            btnLicense.Click += btnLicense_Click;
            // 
            // lblLicense
            // 
            lblLicense.AutoSize = true;
            lblLicense.Location = new System.Drawing.Point(17, 24);
            lblLicense.Name = "lblLicense";
            lblLicense.Size = new System.Drawing.Size(98, 15);
            lblLicense.TabIndex = 1;
            lblLicense.Text = "認証されていません";
            // 
            // Option
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(339, 247);
            this.Controls.Add(grpLicense);
            this.Controls.Add(chkShiftSD);
            this.Controls.Add(chkClipboard);
            this.Controls.Add(picImage);
            this.Controls.Add(btnOK);
            this.Controls.Add(chkCapOpen);
            this.Controls.Add(chkMouseCursor);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Option";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "オプション設定";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)picImage).EndInit();
            grpLicense.ResumeLayout(false);
            grpLicense.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Written to position.json as {"X":..,"Y":..}, holding the screen coordinates of the dialog's
    /// top-left corner.
    /// </summary>
    public class WindowPosition
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
