/*
 * Extension methods for a WinForms RichTextBox that select and colour whole lines by their index
 * in Lines, find the caret, edit the caret's line by sending keystrokes, and save or load plain
 * text through file dialogs. The colouring methods first call SelectLine and then set a selection
 * property, so the chosen line stays selected afterwards. The editing methods focus the box before
 * SendKeys.SendWait, because keystrokes go to whichever control has focus. The save and load
 * methods stream in PlainText form, so colours are not written to disk.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


namespace OxRichTextBoxCommands
{
    public static class RtbCommands
    {


        #region Selection-related Commands
        public static void SelectLine(this RichTextBox richTextBox, int line)
        {
            // line counts line breaks, as Lines does, not the rows a long line wraps into; it must
            // be within Lines or this throws.
            int firstCharIndex = richTextBox.Lines.Take(line).Sum(l => l.Length + 1);
            int numChar = richTextBox.Lines[line].Length;
            richTextBox.Select(firstCharIndex, numChar);
        }

        public static void SetLineBackColor(this RichTextBox richTextBox, int line, Color color)
        {
            richTextBox.SelectLine(line);
            richTextBox.SelectionBackColor = color;
            // Refresh redraws the control at once so the new colour shows immediately.
            richTextBox.Refresh();
        }

        public static void SetLineBackColor(this RichTextBox richTextBox, int line)
        {
            // Uses Pink when no colour is given.
            SetLineBackColor(richTextBox, line, Color.Pink);
        }

        public static void SetWhiteBlackColor(this RichTextBox richTextBox)
        {
            // Make sure the whole text has a white
            // background - standard appearance for text.

            richTextBox.SelectAll();
            // Only the background changes here; text colours are kept, and the whole text is left
            // selected.
            richTextBox.SelectionBackColor = Color.White;
        }

        public static void SetLineColor(this RichTextBox richTextBox, int line, Color color)
        {
            richTextBox.SelectLine(line);
            richTextBox.SelectionColor = color;
            richTextBox.Refresh();
        }

        public static void SetLineColor(this RichTextBox richTextBox, Color color)
        {
            // The line holding the caret is chosen before SelectLine moves the selection.
            int currentLine = GetCurrentLine(richTextBox);
            richTextBox.SelectLine(currentLine);
            richTextBox.SelectionColor = color;
            richTextBox.Refresh();
        }
        #endregion


        #region positional commands
        public static int GetCurrentCursorPositions(this RichTextBox richTextBox)
        {
            // Gives the caret's column as an offset from the start of its line; for example,
            // SelectionStart 7 on a line starting at 5 gives 2.
            return richTextBox.SelectionStart - richTextBox.GetFirstCharIndexOfCurrentLine();
        }

        /// <summary>
        /// For example, Text "ab\ncd" with SelectionStart 4 has one '\n' before the caret, so this
        /// returns 1.
        /// </summary>
        public static int GetCurrentLine(this RichTextBox richTextBox)
        {
            // The index into Lines: line breaks before the caret, not wrapped rows.
            return richTextBox.Text.Take(richTextBox.SelectionStart).Count(c => c == '\n');
        }

        public static void TextInsert(this RichTextBox richTextBox, string text)
        {
            // Inserts a string of code at the current cusor position
            // in the source window

            richTextBox.DeselectAll();
            // Focus makes the keystrokes below reach this box.
            richTextBox.Focus();

            // The desired text code may need to the inserted on the next line

            int currentCursorPositions = richTextBox.GetCurrentCursorPositions();
            int currentLine = GetCurrentLine(richTextBox);
            // The column and line are read before any key is sent, so they describe the caret's
            // original position.
            int currentLineLength = richTextBox.Lines[currentLine].Length;

            if (currentCursorPositions < currentLineLength)
            {
                // END moves the caret past the existing text so that nothing is split.
                SendKeys.SendWait("{END}");
            }

            if (currentLineLength > 0)
            {
                // An empty current line is reused; any other line gets a new line below it.
                SendKeys.SendWait("\n");
            }

            // If inserted text contains any parenthesis then append
            // a pair of parentheses after it.

            if (text.Contains("("))
            {
                // The braces make SendKeys type literal parentheses, since a bare "(" or ")" is a
                // grouping sign in SendKeys syntax.
                SendKeys.SendWait(text + "{(}{)}");
                return;
            }

            SendKeys.SendWait(text);
        }

        public static void CommentCurrentLine(this RichTextBox richTextBox)
        {
            // insert the double comment character to the start
            // of the current line

            richTextBox.DeselectAll();
            richTextBox.Focus();

            int currentCursorPositions = richTextBox.GetCurrentCursorPositions();

            if (currentCursorPositions > 0)
            {
                // HOME is sent only when the caret is not already at column 0.
                SendKeys.SendWait("{HOME}");
            }

            // Types two slashes at the start of the line.
            SendKeys.SendWait("{/}{/}");
        }

        public static void UncommentCurrentLine(this RichTextBox richTextBox)
        {
            // remove the double comment character from the start
            // of the current line

            richTextBox.DeselectAll();
            richTextBox.Focus();

            int currentCursorPositions = richTextBox.GetCurrentCursorPositions();

            int currentLine = GetCurrentLine(richTextBox);

            if (currentCursorPositions > 0)
            {
                SendKeys.SendWait("{HOME}");
            }

            // The line text was read before HOME was sent, so indented lines or lines without "//"
            // are left unchanged, and the two DEL keys remove exactly the slashes.
            if (richTextBox.Lines[currentLine].StartsWith("//"))
            {
                SendKeys.SendWait("{DEL}{DEL}");
            }
        }

        public static void ScrollToEnd(this RichTextBox richTextBox)
        {
            richTextBox.CursorToEnd();
            // Brings the end of the text into view after the caret has moved there.
            richTextBox.ScrollToCaret();
        }

        public static void CursorToEnd(this RichTextBox richTextBox)
        {
            // A start of Int32.MaxValue puts the caret after the last character with nothing
            // selected.
            richTextBox.Select(Int32.MaxValue, 0);
        }
        #endregion

        #region Save and Load commands

        /// <summary>
        /// Returns true and fills both out values when the user confirms the dialog.
        /// </summary>
        public static bool SaveToFile(this RichTextBox richTextBox, string filter, string extension, string currentShortFileName, out string newShortFileName, out FileInfo newFileInfo)
        {
            // Prompt the user for the name of the new Text File.

            SaveFileDialog saveFileDialog1 = new SaveFileDialog()
            {
                AddExtension = true,
                AutoUpgradeEnabled = true,
                DefaultExt = extension,
                FileName = currentShortFileName,
                OverwritePrompt = true,
                Filter = filter
            };

            // On Cancel, both out values are set to null and the method returns false.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                FileInfo selectedFileInfo = new FileInfo(saveFileDialog1.FileName);
                // FileMode.Create makes a new file or truncates an existing one.
                FileStream plaintextfileStream =
                    new FileStream(
                        selectedFileInfo.FullName,
                        FileMode.Create,
                        FileAccess.Write
                    );

                richTextBox.SaveFile(plaintextfileStream, RichTextBoxStreamType.PlainText);
                plaintextfileStream.Close();

                newFileInfo = selectedFileInfo;
                // For example, "notes.txt" gives "notes".
                newShortFileName = ShortFileNameWithoutExtension(selectedFileInfo);

                return true;
            }

            newShortFileName = null;
            newFileInfo = null;
            return false;
        }

        /// <summary>
        /// Writes straight to the given file, overwriting it without a dialog or prompt.
        /// </summary>
        public static void SaveToFile(this RichTextBox richTextBox, FileInfo fileInfo)
        {
            // Saves the current project source code text to the specified
            // FileInfo instance

            FileStream plaintextfileStream =
            new FileStream(
                    fileInfo.FullName,
                    FileMode.Create,
                    FileAccess.Write
            );

            richTextBox.SaveFile(plaintextfileStream, RichTextBoxStreamType.PlainText);
            plaintextfileStream.Close();
        }

        /// <summary>
        /// Returns true after replacing the box's content with the chosen file.
        /// </summary>
        public static bool LoadFromFile(this RichTextBox richTextBox, string filter, string extension, out string shortFileName, out FileInfo fileInfo)
        {
            // Prompt the user for the name of an existing Text File to Open.

            OpenFileDialog openFileDialog1 =
            new OpenFileDialog()
            {
                AddExtension = true,
                AutoUpgradeEnabled = true,
                DefaultExt = extension,
                Filter = filter
            };

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                fileInfo = new FileInfo(openFileDialog1.FileName);

                shortFileName = ShortFileNameWithoutExtension(fileInfo);

                FileStream plaintextfileStream =
                    new FileStream(
                        fileInfo.FullName,
                        FileMode.Open,
                        FileAccess.Read
                    );

                // LoadFile replaces the whole content, so earlier formatting and text are lost.
                richTextBox.LoadFile(plaintextfileStream, RichTextBoxStreamType.PlainText);
                plaintextfileStream.Close();

                return true;
            }

            // On Cancel the out values are a root-path FileInfo and an empty name, not null as in
            // SaveToFile, so callers must check the return value.
            fileInfo = new FileInfo(@"C:\");
            shortFileName = "";
            return false;
        }
        #endregion

        static string ShortFileNameWithoutExtension(FileInfo fileInfo)
        {
            // Name already drops the folder, so only the extension is removed.
            return Path.GetFileNameWithoutExtension(fileInfo.Name);
        }
    }
}
