/*
 * Exercises extension methods on a RichTextBox that holds the three lines "first", "second line"
 * and "third" inside a shown form. The line methods are checked by reading back the selection and
 * its colours. The caret helpers are checked by their line and column results. The file methods
 * write to and read from a temporary folder. The dialog overloads run modally, so AnswerDialog
 * arms a timer first; the timer finds the dialog's controls while the dialog's own loop runs and
 * clicks the chosen button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OxRichTextBoxCommands;
using Xunit;

namespace OxLibraries.Tests
{
    public class RtbCommandsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Form _form = new Form();
        private readonly RichTextBox _box = new RichTextBox { Dock = DockStyle.Fill, Text = "first\nsecond line\nthird" };

        public RtbCommandsTests()
        {
            Directory.CreateDirectory(_dir);
            _form.Controls.Add(_box);
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SelectLineAndSetLineColorColourOneLine()
        {
            // Line indexes start at zero, so 1 selects "second line".
            _box.SelectLine(1);
            Assert.Equal("second line", _box.SelectedText);

            _box.SetLineColor(2, Color.Red);
            _box.Select(2, 0);
            // Without an index the caret's line is used. Offset 2 lies in "first", and that line
            // ends up selected.
            _box.SetLineColor(Color.Blue);
            Assert.Equal("first", _box.SelectedText);

            // The middle line was never coloured, so it keeps the box's ForeColor.
            Color[] colors = { Color.Blue, _box.ForeColor, Color.Red };
            for (int line = 0; line < colors.Length; line++)
            {
                _box.SelectLine(line);
                Assert.Equal(colors[line].ToArgb(), _box.SelectionColor.ToArgb());
            }
        }

        [Fact]
        public void SetLineBackColorAndSetWhiteBlackColorSelectAndSetTheBackground()
        {
            _box.SetLineBackColor(1, Color.Yellow);
            Assert.Equal("second line", _box.SelectedText);
            Assert.Equal(Color.Yellow.ToArgb(), _box.SelectionBackColor.ToArgb());

            // Without a colour, the background becomes pink.
            _box.SetLineBackColor(2);
            Assert.Equal("third", _box.SelectedText);
            Assert.Equal(Color.Pink.ToArgb(), _box.SelectionBackColor.ToArgb());

            _box.SetWhiteBlackColor();
            // The whole text ends up selected with a white background.
            Assert.Equal(_box.Text, _box.SelectedText);
            Assert.Equal(Color.White.ToArgb(), _box.SelectionBackColor.ToArgb());
        }

        [Fact]
        public void CaretLineColumnAndMoveToEnd()
        {
            _box.Select(12, 0);
            Assert.Equal(1, _box.GetCurrentLine());
            Assert.Equal(6, _box.GetCurrentCursorPositions());

            _box.Select(0, 3);
            _box.CursorToEnd();
            // Both helpers drop the three-character selection and leave an empty selection at the
            // end of the text.
            Assert.Equal(new[] { _box.TextLength, 0 }, new[] { _box.SelectionStart, _box.SelectionLength });

            _box.Select(0, 3);
            _box.ScrollToEnd();
            Assert.Equal(new[] { _box.TextLength, 0 }, new[] { _box.SelectionStart, _box.SelectionLength });
        }

        [Fact]
        public void SaveToFileWritesPlainTextDirectlyOrThroughTheDialog()
        {
            FileInfo direct = new FileInfo(Path.Combine(_dir, "direct.txt"));
            _box.SaveToFile(direct);
            Assert.Equal(_box.Text, File.ReadAllText(direct.FullName));

            string path = Path.Combine(_dir, "saved.txt");
            string shortName;
            FileInfo fileInfo;
            AnswerDialog("Save", path);
            // The short name is the file name without its extension.
            Assert.True(_box.SaveToFile("Text|*.txt", "txt", "start", out shortName, out fileInfo));
            Assert.Equal("saved", shortName);
            Assert.Equal(path, fileInfo.FullName);
            Assert.Equal(_box.Text, File.ReadAllText(path));

            AnswerDialog("Cancel", null);
            Assert.False(_box.SaveToFile("Text|*.txt", "txt", "start", out shortName, out fileInfo));
            Assert.Null(shortName);
            Assert.Null(fileInfo);
        }

        [Fact]
        public void LoadFromFileReplacesTheTextThroughTheDialog()
        {
            string path = Path.Combine(_dir, "loaded.txt");
            File.WriteAllText(path, "loaded\ntext");
            string shortName;
            FileInfo fileInfo;

            AnswerDialog("Open", path);
            Assert.True(_box.LoadFromFile("Text|*.txt", "txt", out shortName, out fileInfo));
            Assert.Equal("loaded", shortName);
            Assert.Equal(path, fileInfo.FullName);
            Assert.Equal("loaded\ntext", _box.Text);

            AnswerDialog("Cancel", null);
            // Cancelling a load gives an empty short name and a non-null FileInfo, unlike a
            // cancelled save, which gives nulls. The text stays as it was.
            Assert.False(_box.LoadFromFile("Text|*.txt", "txt", out shortName, out fileInfo));
            Assert.Equal("", shortName);
            Assert.NotNull(fileInfo);
            Assert.Equal("loaded\ntext", _box.Text);
        }

        /// <summary>
        /// Answers the next file dialog once it is shown: types the file name, if any, into its
        /// editable ComboBox and clicks the button with the given text.
        /// </summary>
        private static void AnswerDialog(string button, string fileName)
        {
            // A Forms Timer ticks on the UI thread, so it keeps running while the modal dialog's
            // loop is active. It polls every 200 ms until the button appears.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                Control[] controls = Application.OpenForms.Cast<Form>().ToList().SelectMany(AllControls).ToArray();
                Button answer = controls.OfType<Button>().FirstOrDefault(b => b.Text == button);
                if (answer == null)
                {
                    return;
                }
                // Disposing the timer stops further ticks, so the dialog is answered only once.
                timer.Dispose();
                if (fileName != null)
                {
                    // The file name box is expected to be the only editable ComboBox, and Single
                    // throws if there is not exactly one.
                    controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                }
                answer.PerformClick();
            };
            timer.Start();
        }

        private static Control[] AllControls(Control parent)
        {
            // Depth first: each control comes before all of its descendants.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c))).ToArray();
        }
    }
}
