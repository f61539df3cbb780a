/*
 * Fills a list with the pattern names read from the numbered mask files and keeps a parallel list
 * of file numbers, so that a list index can be turned back into a file. New and Edit both open
 * MaskEditorForm as a modal dialog. New passes the first unused number, and Edit passes the chosen
 * entry's number and name. When the editor returns OK, the list is reloaded and the saved name is
 * selected again. Select stores the chosen name, not its number, and the window closes whether or
 * not that write succeeded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;

namespace MaskShot
{
    /// <summary>
    /// The pattern window: lists the saved patterns (DAT\mask01.json to mask99.json, the range
    /// capture searches), opens MaskEditorForm to create or edit one, and selects the one capture
    /// uses by writing DAT\selected_pattern.json.
    /// </summary>
    public class MaskEdit : Form
    {
        private System.ComponentModel.IContainer? components = null;
        private ListBox lstPatterns = null!;
        private Button btnNew = null!;
        private Button btnEditPattern = null!;
        private Button btnSelect = null!;

        /// <summary>
        /// Handed on to every MaskEditorForm this window opens; Dispose here does not dispose it,
        /// so the caller keeps ownership.
        /// </summary>
        private readonly Bitmap screenshot;
        // The mask file number of each list entry, in list order.
        private readonly List<int> maskNumbers = new();

        public MaskEdit(Bitmap screenshot)
        {
            // Must run before LoadPatterns, because lstPatterns is only created inside
            // InitializeComponent.
            InitializeComponent();
            this.screenshot = screenshot;
            LoadPatterns();

            btnNew.Click += btnNew_Click;
            btnEditPattern.Click += btnEditPattern_Click;
            btnSelect.Click += btnSelect_Click;
        }

        private static string MaskPath(int number)
        {
            // D2 pads to two digits, so 7 gives mask07.json and 99 gives mask99.json.
            return Path.Combine(Application.StartupPath, "DAT", $"mask{number:D2}.json");
        }

        private void LoadPatterns()
        {
            lstPatterns.Items.Clear();
            maskNumbers.Clear();

            // Missing or unreadable files are skipped, as capture skips them.
            for (int i = 1; i <= 99; i++)
            {
                string path = MaskPath(i);
                if (!File.Exists(path)) continue;

                try
                {
                    // A file whose JSON is the literal null is skipped too; for files 01 and 03
                    // the list holds [a, c] and maskNumbers holds [1, 3].
                    var data = JsonSerializer.Deserialize<MaskData>(File.ReadAllText(path));
                    if (data != null)
                    {
                        lstPatterns.Items.Add(data.PatternName);
                        maskNumbers.Add(i);
                    }
                }
                catch { }
            }
        }

        private void btnNew_Click(object? sender, EventArgs e)
        {
            // A new pattern takes the first number with no file, so no file is overwritten.
            int number = 1;
            while (number <= 99 && File.Exists(MaskPath(number))) number++;

            // The loop stops at 100 only when all 99 files exist.
            if (number > 99)
            {
                MessageBox.Show("これ以上パターンを登録できません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // An empty name and isNewCreate true make the editor start a fresh pattern under this
            // number.
            OpenEditor(number, "", true);
        }

        private void btnEditPattern_Click(object? sender, EventArgs e)
        {
            if (IsPatternChosen())
            {
                // maskNumbers shares its order with the list items, so the selected index gives
                // the file number.
                OpenEditor(maskNumbers[lstPatterns.SelectedIndex], (string)lstPatterns.SelectedItem, false);
            }
        }

        private void OpenEditor(int maskNumber, string maskName, bool isNewCreate)
        {
            // Passing this as owner keeps the editor above this always-on-top window; the using
            // block disposes the editor once its dialog closes.
            using (var editor = new MaskEditorForm(screenshot, maskNumber, maskName, isNewCreate, this))
            {
                if (editor.ShowDialog(this) == DialogResult.OK)
                {
                    // Reloading picks up a new file or a renamed pattern; selecting by name picks
                    // the first entry with that name if two patterns share it.
                    LoadPatterns();
                    lstPatterns.SelectedItem = editor.SavedPatternName;
                }
            }
        }

        private void btnSelect_Click(object? sender, EventArgs e)
        {
            if (!IsPatternChosen()) return;

            string name = (string)lstPatterns.SelectedItem;
            try
            {
                string folder = Path.Combine(Application.StartupPath, "DAT");
                Directory.CreateDirectory(folder);
                // Serializes to {"Pattern":"name"}, so capture has to find the mask file by
                // matching PatternName.
                var selected = new Dictionary<string, string> { ["Pattern"] = name };
                File.WriteAllText(Path.Combine(folder, "selected_pattern.json"), JsonSerializer.Serialize(selected));

                MessageBox.Show("パターン '" + name + "' を選択しました。", "選択完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // A failed write is only reported; execution still reaches Close below.
                MessageBox.Show("パターンの選択に失敗しました。\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Selecting is what the window is for, so it closes afterwards.
            this.Close();
        }

        private bool IsPatternChosen()
        {
            // Returns false and shows a prompt when nothing is selected, so both callers can
            // simply return.
            if (lstPatterns.SelectedIndex >= 0) return true;

            MessageBox.Show("パターンを選択してください。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the list on the left and the three buttons stacked 34 px apart at x 224, in a
        /// fixed-size, always-on-top dialog.
        /// </summary>
        private void InitializeComponent()
        {
            lstPatterns = new ListBox();
            btnNew = new Button();
            btnEditPattern = new Button();
            btnSelect = new Button();
            this.SuspendLayout();
            // 
            // lstPatterns
            // 
            lstPatterns.ItemHeight = 15;
            lstPatterns.Location = new Point(12, 12);
            lstPatterns.Name = "lstPatterns";
            lstPatterns.Size = new Size(200, 184);
            lstPatterns.TabIndex = 0;
            // 
            // btnNew
            // 
            btnNew.Location = new Point(224, 12);
            btnNew.Name = "btnNew";
            btnNew.Size = new Size(90, 28);
            btnNew.TabIndex = 1;
            btnNew.Text = "新規作成";
            btnNew.UseVisualStyleBackColor = true;
            // 
            // btnEditPattern
            // 
            btnEditPattern.Location = new Point(224, 46);
            btnEditPattern.Name = "btnEditPattern";
            btnEditPattern.Size = new Size(90, 28);
            btnEditPattern.TabIndex = 2;
            btnEditPattern.Text = "編集";
            btnEditPattern.UseVisualStyleBackColor = true;
            // 
            // btnSelect
            // 
            btnSelect.Location = new Point(224, 80);
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new Size(90, 28);
            btnSelect.TabIndex = 3;
            btnSelect.Text = "選択";
            btnSelect.UseVisualStyleBackColor = true;
            // 
            // MaskEdit
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(326, 208);
            this.Controls.Add(btnSelect);
            this.Controls.Add(btnEditPattern);
            this.Controls.Add(btnNew);
            this.Controls.Add(lstPatterns);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MaskEdit";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "マスクパターン";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
