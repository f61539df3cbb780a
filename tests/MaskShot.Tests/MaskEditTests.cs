/*
 * Drives MaskEdit and MaskEditorForm through the Ui helpers, starting each test from an empty DAT
 * folder. Mask files are written as raw JSON text, and the editor's protected mouse and key
 * handlers are called by reflection. The queued steps answer the editor, the name input and each
 * message box in order. Each test then reads the saved files back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Xunit;

namespace MaskShot.Tests
{
    public class MaskEditTests : IDisposable
    {
        private MaskEdit maskEdit;
        private ToolBar toolBar;

        public MaskEditTests()
        {
            // Deletes DAT and CAP, so each test starts with no mask, option or selection file.
            Ui.Reset();
        }

        public void Dispose()
        {
            maskEdit?.Dispose();
            toolBar?.Close();
        }

        private void OpenMaskEdit()
        {
            // A blank 1024x768 bitmap serves as the screenshot the editor draws on.
            maskEdit = new MaskEdit(new Bitmap(1024, 768));
            maskEdit.Show();
        }

        private ListBox Patterns => Ui.Get<ListBox>(maskEdit, "lstPatterns");

        private static string MaskFile(string name, string masks = "")
        {
            // masks is inserted as raw text inside the array, so callers pass already-formed mask
            // objects.
            return "{\"PatternName\":\"" + name + "\",\"Masks\":[" + masks + "]}";
        }

        private static MaskData ReadMask(string file)
        {
            return JsonSerializer.Deserialize<MaskData>(File.ReadAllText(Path.Combine(Ui.Dat, file)));
        }

        /// <summary>
        /// One down, one move and one up, so the editor sees a single drag from the first point to
        /// the second.
        /// </summary>
        private static void Drag(Form editor, int x1, int y1, int x2, int y2)
        {
            Ui.Call(editor, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
            Ui.Call(editor, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x2, y2, 0));
            Ui.Call(editor, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x2, y2, 0));
        }

        private static void Press(Form editor, Keys key)
        {
            Ui.Call(editor, "OnKeyDown", new KeyEventArgs(key));
        }

        [Fact]
        public void NewPatternSavesDraggedRectangleUnderFirstFreeNumber()
        {
            // With 01 and 03 present, the first free number is 02.
            Ui.WriteDat("mask01.json", MaskFile("a"));
            Ui.WriteDat("mask03.json", MaskFile("c"));
            OpenMaskEdit();

            Ui.Run(() => Ui.Click(maskEdit, "btnNew"),
                Ui.On<MaskEditorForm>(f => { Drag(f, 300, 200, 100, 120); Press(f, Keys.Enter); }),
                Ui.Input("  new  "),
                Ui.Reply("パターン 'new' を保存しました。"));

            var saved = ReadMask("mask02.json");
            Assert.Equal("new", saved.PatternName);
            var mask = Assert.Single(saved.Masks);
            // The drag ran backwards from (300,200) to (100,120), and the rectangle is normalized
            // to x 100, y 120, width 300-100=200, height 200-120=80.
            Assert.Equal(new Rectangle(100, 120, 200, 80), new Rectangle(mask.X, mask.Y, mask.Width, mask.Height));
            // The list follows file-number order, so the new pattern in file 02 sits between a and
            // c, and its name is stored trimmed.
            Assert.Equal(new[] { "a", "new", "c" }, Patterns.Items.Cast<string>());
            Assert.Equal("new", Patterns.SelectedItem);
        }

        [Fact]
        public void SmallDragsAndAnEleventhRectangleAreNotKept()
        {
            // Built directly as pattern 5 in create mode, without a MaskEdit owner.
            using (var editor = new MaskEditorForm(new Bitmap(1024, 768), 5, "rules", true))
            {
                Ui.Run(() => editor.ShowDialog(),
                    Ui.On<MaskEditorForm>(f =>
                    {
                        // This drag is 10 wide and is dropped, while the next one, 11 by 11, is
                        // kept.
                        Drag(f, 10, 10, 20, 60);
                        Drag(f, 10, 100, 21, 111);
                        // Ten more 20x30 drags at x 50 to 500 make eleven kept candidates, and
                        // only the first ten are saved, so the last one saved starts at x 450.
                        for (int i = 1; i <= 10; i++) Drag(f, 50 * i, 300, 50 * i + 20, 330);
                        Press(f, Keys.Enter);
                    }),
                    Ui.Reply("パターン 'rules' を保存しました。"));
            }

            var saved = ReadMask("mask05.json");
            Assert.Equal(10, saved.Masks.Count);
            Assert.Equal(new[] { 11, 11 }, new[] { saved.Masks[0].Width, saved.Masks[0].Height });
            Assert.Equal(450, saved.Masks.Last().X);
        }

        [Fact]
        public void EditOpensSavedPatternAndRightClickDeletesAMask()
        {
            // Two 50x50 masks, one at (10,10) and one at (100,100).
            Ui.WriteDat("mask02.json", MaskFile("old", "{\"X\":10,\"Y\":10,\"Width\":50,\"Height\":50},{\"X\":100,\"Y\":100,\"Width\":50,\"Height\":50}"));
            OpenMaskEdit();
            Patterns.SelectedIndex = 0;

            Ui.Run(() => Ui.Click(maskEdit, "btnEditPattern"),
                Ui.On<MaskEditorForm>(f =>
                {
                    // (120,120) lies only inside the second mask, which spans 100 to 149, so that
                    // one is removed after Yes is answered.
                    Ui.Call(f, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 120, 120, 0));
                    Press(f, Keys.Enter);
                }),
                Ui.Reply("このマスクを削除しますか？", DialogResult.Yes),
                Ui.Reply("パターン 'old' を保存しました。"));

            var saved = ReadMask("mask02.json");
            Assert.Equal("old", saved.PatternName);
            Assert.Equal(10, Assert.Single(saved.Masks).X);
        }

        [Fact]
        public void EmptyNameOrEscWritesNothing()
        {
            OpenMaskEdit();

            // A blank name trims to empty, so saving is cancelled with a message.
            Ui.Run(() => Ui.Click(maskEdit, "btnNew"),
                Ui.On<MaskEditorForm>(f => { Drag(f, 100, 100, 200, 200); Press(f, Keys.Enter); }),
                Ui.Input(" "),
                Ui.Reply("パターン名が入力されなかったため、マスク登録をキャンセルしました。"));
            // Escape closes the editor straight away, with no name prompt and no message.
            Ui.Run(() => Ui.Click(maskEdit, "btnNew"),
                Ui.On<MaskEditorForm>(f => { Drag(f, 100, 100, 200, 200); Press(f, Keys.Escape); }));

            // DAT was never created, so neither run wrote a file.
            Assert.False(Directory.Exists(Ui.Dat));
            Assert.Empty(Patterns.Items);
        }

        [Fact]
        public void SelectWritesThePatternThatCaptureFinds()
        {
            Ui.WriteDat("mask01.json", MaskFile("a"));
            Ui.WriteDat("mask02.json", MaskFile("b"));
            OpenMaskEdit();
            Patterns.SelectedIndex = 1;

            Ui.Run(() => Ui.Click(maskEdit, "btnSelect"), Ui.Reply("パターン 'b' を選択しました。"));

            // Selecting closes the window.
            Assert.False(maskEdit.Visible);
            toolBar = Ui.StartToolBar();
            // The toolbar resolves the stored name b to mask02.json, the file whose PatternName is
            // b.
            string selected = (string)Ui.Call(toolBar, "LoadSelectedPatternName");
            Assert.Equal(Path.Combine(Ui.Dat, "mask02.json"), Ui.Call(toolBar, "GetMaskFilePathByPatternName", selected));
        }
    }
}
