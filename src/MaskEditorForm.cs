/*
 * Shows a borderless, maximized, topmost copy of a screenshot. The user drags rectangles with the
 * left button, removes one with a right click, and presses Enter to save or Esc to cancel.
 * Committed rectangles live in maskRects. The mouse handlers grow currentRect while isDrawing is
 * set and commit it on release. OnPaint redraws the image with every committed rectangle plus the
 * one being dragged. Each mask number maps to a JSON file under DAT beside the executable; that
 * file is read at construction when editing an existing mask and written on Enter, after which the
 * caller can read DialogResult and SavedPatternName.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.Json;
using System.IO;
using System;
using System.Linq;

namespace MaskShot
{
    public class MaskEditorForm : Form
    {
        /// <summary>
        /// The form's own clone of the screenshot, disposed in Dispose; OnPaint clones it again on
        /// every paint so drawing masks never alters it.
        /// </summary>
        private Bitmap originalImage;
        /// <summary>
        /// Committed masks in client coordinates, in the order they were added. OnMouseDown stops
        /// new drags at 10, but LoadMaskData replaces the list with however many the file holds.
        /// </summary>
        private List<Rectangle> maskRects = new();
        private bool isDrawing = false;
        private Point startPoint;
        private Rectangle currentRect;
        /// <summary>
        /// Formatted with D2 into the file name, so 3 gives mask03.json and 12 gives mask12.json.
        /// </summary>
        private readonly int maskNumber;
        private bool isNew = true;
        private string patternName = "";
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// Holds the name passed in, loaded from file or typed at the Enter prompt; it may be empty
        /// when the form was cancelled.
        /// </summary>
        public string SavedPatternName => patternName;

        public MaskEditorForm(Bitmap screenshot, int maskNumber, string maskName, bool isNewCreate, Form? parent = null)
        {
            InitializeComponent();
            originalImage = (Bitmap)screenshot.Clone();
            this.maskNumber = maskNumber;

            this.patternName = maskName;
            this.isNew = isNewCreate;

            this.FormBorderStyle = FormBorderStyle.None;
            this.WindowState = FormWindowState.Maximized;
            this.TopMost = true;
            this.DoubleBuffered = true;
            this.KeyPreview = true;
            this.Cursor = Cursors.Cross;

            this.KeyDown += MaskEditorForm_KeyDown;

            // Loading runs after the name is assigned, so a name stored in the file replaces
            // maskName, and a null stored name becomes "".
            if (!isNew)
            {
                LoadMaskData();
            }
        }

        // ✅ Escキーで終了、Enterで保存・終了
        private void MaskEditorForm_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Enter)
            {
                // The prompt appears only when creating with no name yet; editing an existing mask
                // saves whatever name it already has, even a blank one.
                if (isNew && string.IsNullOrWhiteSpace(patternName))
                {
                    // TopMost is dropped while the input box is open so the box can show above
                    // this maximized topmost form, then restored.
                    this.TopMost = false;
                    string input = Microsoft.VisualBasic.Interaction.InputBox("登録するパターン名を入力してください：", "新規マスク登録", "", -1, -1);
                    this.TopMost = true;

                    // InputBox returns an empty string on Cancel, so cancelling and entering only
                    // spaces both close with Cancel and write nothing.
                    if (string.IsNullOrWhiteSpace(input))
                    {
                        System.Windows.Forms.MessageBox.Show("パターン名が入力されなかったため、マスク登録をキャンセルしました。", "キャンセル", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                    patternName = input.Trim();
                }

                // SaveMaskData shows its own message on failure and returns nothing, so the form
                // closes with OK in either case.
                SaveMaskData();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Each paint fills every mask with translucent red (alpha 80) and a 2px red border on a
        /// fresh copy, then stretches the copy over the client area. The blue drag outline goes
        /// straight onto the screen because it isn't a committed mask, and the instruction text
        /// comes last so it sits on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            using Bitmap paintBmp = (Bitmap)originalImage.Clone();
            using Graphics g = Graphics.FromImage(paintBmp);

            using Pen redBorderPen = new Pen(Color.Red, 2);
            using Brush redFillBrush = new SolidBrush(Color.FromArgb(80, Color.Red));

            foreach (var rect in maskRects)
            {
                g.FillRectangle(redFillBrush, rect);
                g.DrawRectangle(redBorderPen, rect);
            }

            e.Graphics.DrawImage(paintBmp, this.ClientRectangle);

            if (isDrawing && currentRect != Rectangle.Empty)
            {
                e.Graphics.DrawRectangle(Pens.Blue, currentRect);
            }

            string instructionText = "ESCキーで終了 / Enterキーで登録 ※最大10マスクまで追加可能 / 右クリックでマスク削除";
            using Font font = new Font("メイリオ", 12, FontStyle.Bold);
            PointF textOrigin = new PointF(20, 20);

            // The text is drawn in white at the eight one-pixel offsets around the origin, then in
            // red at the origin, giving an outline that stays readable over any screenshot.
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx != 0 || dy != 0)
                    {
                        e.Graphics.DrawString(instructionText, font, Brushes.White, textOrigin.X + dx, textOrigin.Y + dy);
                    }
                }
            }
            e.Graphics.DrawString(instructionText, font, Brushes.Red, textOrigin);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left press starts a drag only while fewer than 10 masks exist; with 10 masks it
            // does nothing until one is deleted.
            if (e.Button == MouseButtons.Left && maskRects.Count < 10)
            {
                isDrawing = true;
                startPoint = e.Location;
                currentRect = new Rectangle(e.Location, System.Drawing.Size.Empty);
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Walks from the end so that where masks overlap, the most recently added one
                // (painted on top) is the one offered; break limits each right click to one
                // prompt.
                for (int i = maskRects.Count - 1; i >= 0; i--)
                {
                    if (maskRects[i].Contains(e.Location))
                    {
                        var result = System.Windows.Forms.MessageBox.Show("このマスクを削除しますか？", "確認", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            maskRects.RemoveAt(i);
                            Invalidate();
                        }
                        break;
                    }
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (isDrawing)
            {
                // Normalises the drag so that moving up or left still gives a positive size: start
                // (100,80) to (40,120) gives x 40, y 80, width 60, height 40.
                currentRect = new Rectangle(
                    Math.Min(startPoint.X, e.X),
                    Math.Min(startPoint.Y, e.Y),
                    Math.Abs(e.X - startPoint.X),
                    Math.Abs(e.Y - startPoint.Y)
                );

                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (isDrawing)
            {
                isDrawing = false;
                // Drags of 10px or less in either direction are discarded, so a plain click never
                // becomes a mask; 11×50 is kept, 10×50 is dropped.
                if (currentRect.Width > 10 && currentRect.Height > 10)
                {
                    maskRects.Add(currentRect);
                }
                // Reset so that OnPaint stops drawing the blue outline.
                currentRect = Rectangle.Empty;
                Invalidate();
            }
        }

        private void LoadMaskData()
        {
            // Uses the same path rule as SaveMaskData. A missing file leaves an empty mask list
            // and the name that was passed in.
            string path = Path.Combine(Application.StartupPath, "DAT", $"mask{maskNumber:D2}.json");
            if (!File.Exists(path)) return;

            try
            {
                string json = File.ReadAllText(path);
                var data = JsonSerializer.Deserialize<MaskData>(json);
                if (data != null)
                {
                    patternName = data.PatternName ?? "";
                    // A null Masks value gives an empty list rather than null. Any read or parse
                    // error shows a warning and leaves the fields as they were.
                    maskRects = data.Masks?.Select(m => new Rectangle(m.X, m.Y, m.Width, m.Height)).ToList() ?? new List<Rectangle>();
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("マスクデータの読み込みに失敗しました。\n" + ex.Message, "読み込みエラー", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        private void SaveMaskData()
        {
            try
            {
                // Rectangles are flattened to plain X/Y/Width/Height so that the file has the
                // shape LoadMaskData reads back.
                var maskData = new MaskData
                {
                    PatternName = patternName,
                    Masks = maskRects.Select(r => new MaskInfo { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height }).ToList()
                };

                string dir = Path.Combine(Application.StartupPath, "DAT");
                string path = Path.Combine(dir, $"mask{maskNumber:D2}.json");
                // Creates DAT when it is absent and does nothing when it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);

                string json = JsonSerializer.Serialize(maskData, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(path, json);

                System.Windows.Forms.MessageBox.Show("パターン '" + patternName + "' を保存しました。", "保存完了", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("マスクの保存に失敗しました。\n" + ex.Message, "エラー", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The cloned screenshot belongs to this form, so it is released only on managed
                // disposal, before the base class runs.
                originalImage.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(184, 93);
            this.ControlBox = false;
            this.Name = "MaskEditorForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Shape of each maskNN.json file. The property names are used as JSON keys, so renaming one
    /// stops existing files from loading into it.
    /// </summary>
    public class MaskData
    {
        public string PatternName { get; set; } = "";
        public List<MaskInfo> Masks { get; set; } = new();
    }

    /// <summary>
    /// One mask rectangle in the editor's client pixel coordinates.
    /// </summary>
    public class MaskInfo
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
