/*
 * Tests the static Log class, and each test goes through the same steps. It starts one or more
 * outputs, which can be a log file, the RichTextBox on a visible form, or NewMessage subscribers
 * kept in two lists. It sets the level properties and then checks what each output received.
 * Writes may land later, so ReadWhenStill, Pump and TakeRecord wait for them with a time limit.
 * Dispose stops every output and puts the shared settings back, so the next test starts from the
 * same state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using OxLogger;
using OxRichTextBoxCommands;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OxLibraries.Tests
{
	/// <summary>
	/// Log is static, so its tests stay in this one class (one collection) and each undoes what
	/// it starts.
	/// </summary>
	public class LogTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own empty temporary
		/// folder.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private readonly Form _form = new Form();
		private readonly RichTextBox _box = new RichTextBox { Dock = DockStyle.Fill };
		private readonly List<string> _events = new List<string>();
		private readonly List<int> _eventThreads = new List<int>();

		public LogTests()
		{
			Directory.CreateDirectory(_dir);
			_form.Controls.Add(_box);
			// Showing the form creates the control handles that the focus check and the
			// cross-thread queuing tests need.
			_form.Show();
		}

		public void Dispose()
		{
			// Outputs are stopped before the form that owns the box is disposed and before the
			// folder is deleted.
			Log.StopWriteLogToFile();
			Log.StopWriteLogToRichTextBox();
			Log.SynchronizeWithControl(null);
			Log.NewMessage -= OnNewMessage;
			// Restores every switch the tests change, back to the values the other tests expect.
			Log.LogToFile.WithDateMark = Log.LogToFile.WithTypeMark = true;
			Log.LogToRichTextBox.WithTypeMark = false;
			Log.LogToRichTextBox.ColorLines = true;
			Log.LogToEventMessage.WithTypeMark = false;
			_form.Dispose();
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void FileGetsOneDatedTypedLinePerMessage()
		{
			string path = Path.Combine(_dir, "file.log");
			Log.StartWriteLogToFile(path);

			Log.InfoMessage = "one";
			Log.WarningMessage = "two";
			Log.ErrorMessage = "three";
			Log.CriticalMessage = "four";

			// The test expects each line to start with "[", the short date, " - ", then a time up
			// to "] ". The part after the first "] " is compared exactly.
			string datePrefix = Regex.Escape("[" + DateTime.Now.ToShortDateString() + " - ");
			string[] lines = ReadWhenStill(path);
			Assert.All(lines, line => Assert.Matches("^" + datePrefix + @"[^\]]+\] ", line));
			// Type marks are padded to eight characters, the length of "Critical", so "Info"
			// becomes "Info    ".
			Assert.Equal(new[] { "[Info    ] one", "[Warning ] two", "[Error   ] three", "[Critical] four" },
			             lines.Select(line => line.Substring(line.IndexOf("] ") + 2)));
		}

		[Fact]
		public void FileWithoutMarksGetsBareTextAndNothingAfterStop()
		{
			string path = Path.Combine(_dir, "file.log");
			Log.LogToFile.WithDateMark = Log.LogToFile.WithTypeMark = false;
			Log.StartWriteLogToFile(path);

			Log.WarningMessage = "bare";
			string[] lines = ReadWhenStill(path);
			Log.StopWriteLogToFile();
			Log.WarningMessage = "after stop";
			// Gives a write that might still be queued after the stop time to reach the file
			// before it is read again.
			Thread.Sleep(500);

			Assert.Equal(new[] { "bare" }, lines);
			Assert.Equal(lines, File.ReadAllLines(path));
		}

		[Fact]
		public void BoxGetsOneColouredLinePerMessage()
		{
			TextBox typing = new TextBox();
			_form.Controls.Add(typing);
			typing.Focus();
			Log.StartWriteLogToRichTextBox(_box);

			// The second message wraps in the box, and the box never takes the focus.
			string wrapped = string.Join(" ", Enumerable.Repeat("two", 100));
			Log.InfoMessage = "one";
			Log.WarningMessage = wrapped;
			Log.ErrorMessage = "three";
			Log.CriticalMessage = "four";

			Assert.True(typing.Focused);
			// The trailing empty line shows that every message ends with a line break. The
			// 100-word line counts as one logical line even though it wraps.
			Assert.Equal(new[] { "one", wrapped, "three", "four", "" }, _box.Lines);
			Color[] colors = { Color.Black, Color.Blue, Color.Red, Color.DarkOrange };
			for (int line = 0; line < colors.Length; line++)
			{
				// Find returns where the line's text starts, and selecting that line lets
				// SelectionColor report its colour.
				_box.Select(_box.Find(_box.Lines[line]), _box.Lines[line].Length);
				Assert.Equal(colors[line].ToArgb(), _box.SelectionColor.ToArgb());
			}
		}

		[Fact]
		public void BoxWithTypeMarkAndNoColoursKeepsForeColorAndStops()
		{
			Log.LogToRichTextBox.WithTypeMark = true;
			Log.LogToRichTextBox.ColorLines = false;
			Log.StartWriteLogToRichTextBox(_box);

			Log.ErrorMessage = "plain";
			Log.StopWriteLogToRichTextBox();
			Log.ErrorMessage = "after stop";

			Assert.Equal(new[] { "[Error   ] plain", "" }, _box.Lines);
			_box.SelectLine(0);
			Assert.Equal(_box.ForeColor.ToArgb(), _box.SelectionColor.ToArgb());
		}

		[Fact]
		public void BoxQueuesMessageFromAnotherThreadToItsOwn()
		{
			Log.StartWriteLogToRichTextBox(_box);

			RunOnWorker(() => Log.WarningMessage = "from worker");
			// The worker has finished, yet the box is still empty, because the write waits in the
			// UI thread's message queue until Pump runs it.
			Assert.Equal("", _box.Text);
			Pump(() => _box.TextLength > 0);

			Assert.Equal(new[] { "from worker", "" }, _box.Lines);
		}

		[Fact]
		public void NewMessageReachesSubscribersOnTheSyncControlThread()
		{
			Log.SynchronizeWithControl(_box);
			Log.NewMessage += OnNewMessage;

			Log.ErrorMessage = "here";
			RunOnWorker(() => Log.CriticalMessage = "there");
			Pump(() => _events.Count == 2);

			Assert.Equal(new[] { "Error: here", "Critical: there" }, _events);
			// Both events, including the one raised by the worker, must arrive on the test thread,
			// which owns _box.
			Assert.All(_eventThreads, thread => Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread));
		}

		[Fact]
		public void NewMessageWithoutSyncControlThrowsAfterTheOutputsAreWritten()
		{
			string path = Path.Combine(_dir, "file.log");
			Log.StartWriteLogToFile(path);
			Log.NewMessage += OnNewMessage;

			// With no synchronising control, raising NewMessage throws, yet the line already
			// reached the file and the handler never ran.
			Assert.Throws<ApplicationException>(() => Log.InfoMessage = "logged anyway");

			Assert.Single(ReadWhenStill(path));
			Assert.Empty(_events);
		}

		[Fact]
		public void NewMessageCarriesTheEventMarks()
		{
			Log.SynchronizeWithControl(_box);
			Log.NewMessage += OnNewMessage;

			Log.LogToEventMessage.WithTypeMark = true;
			Log.InfoMessage = "x";
			Log.LogToEventMessage.WithTypeMark = false;
			Log.InfoMessage = "x";

			Assert.Equal(new[] { "Info: [Info    ] x", "Info: x" }, _events);
		}

		[Fact]
		public void OpenLogFileStartsNotepadOnTheRootedOrBaseFolderPath()
		{
			string bin = Path.Combine(_dir, "bin");
			string record = Path.Combine(_dir, "argument");
			Directory.CreateDirectory(bin);
			// Puts a shell script named notepad.exe first on PATH (the ":" separator is the Unix
			// form). The script writes its first argument to the record file.
			File.WriteAllText(Path.Combine(bin, "notepad.exe"), "#!/bin/sh\nprintf '%s' \"$1\" > " + record + "\n");
			Process.Start("chmod", "+x " + Path.Combine(bin, "notepad.exe")).WaitForExit();
			string oldPath = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", bin + ":" + oldPath);
			try
			{
				Log.StartWriteLogToFile(Path.Combine(_dir, "rooted.log"));
				Log.OpenLogFile();
				Assert.Equal(Path.Combine(_dir, "rooted.log"), TakeRecord(record));

				Log.StartWriteLogToFile("relative.log");
				Log.OpenLogFile();
				// Mono splits Arguments like a shell, so the "\\" before the name escapes the next
				// character and does not arrive.
				Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "relative.log", TakeRecord(record));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", oldPath);
			}
		}

		private void OnNewMessage(string message, Log.Types type)
		{
			_events.Add(type + ": " + message);
			_eventThreads.Add(Thread.CurrentThread.ManagedThreadId);
		}

		private static void RunOnWorker(ThreadStart work)
		{
			Thread worker = new Thread(work);
			worker.Start();
			worker.Join();
		}

		/// <summary>
		/// Runs the message loop every 10 ms until done is true or 10 000 ms pass. A timeout
		/// returns quietly and leaves the next assertion to fail.
		/// </summary>
		private static void Pump(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 10000)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Waits until the file's length holds still, since a read while an append is queued makes
		/// that append fail under Mono, then reads its lines.
		/// </summary>
		private static string[] ReadWhenStill(string path)
		{
			// Starting at -1 means the first poll can never match. Two polls 300 ms apart must see
			// the same non-zero length, for example 0, then 12, then 12, which stops at the third
			// poll.
			long length = -1;
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < 10000)
			{
				Thread.Sleep(300);
				FileInfo file = new FileInfo(path);
				if (file.Exists && file.Length > 0 && file.Length == length)
				{
					break;
				}
				length = file.Exists ? file.Length : -1;
			}
			return File.ReadAllLines(path);
		}

		private static string TakeRecord(string record)
		{
			Pump(() => File.Exists(record));
			// The file may exist before the script has finished writing it. Deleting it afterwards
			// makes the next call wait for a new record.
			Thread.Sleep(100);
			string argument = File.ReadAllText(record);
			File.Delete(record);
			return argument;
		}
	}
}
