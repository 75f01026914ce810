using System;
using System.Threading;
using System.Windows.Forms;
using OxLogger;

namespace Example
{
	/// <summary>
	/// Starts both libraries: a form whose RichTextBox shows one coloured line per level, the same
	/// lines in Log.log, and each message written to the console by a NewMessage subscriber.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Form form = new Form { Text = "OxLogger example" };
			RichTextBox box = new RichTextBox { Dock = DockStyle.Fill };
			form.Controls.Add(box);

			form.Shown += delegate
			{
				Log.StartWriteLogToRichTextBox(box);
				Log.StartWriteLogToFile();
				Log.NewMessage += (message, type) => Console.WriteLine(type + ": " + message);

				Log.InfoMessage = "Info from the form";
				Log.WarningMessage = "Warning from the form";
				Log.ErrorMessage = "Error from the form";
				Thread worker = new Thread(() => Log.CriticalMessage = "Critical from a worker thread");
				worker.Start();
				worker.Join();

				Log.OpenLogFile();
			};

			Application.Run(form);
		}
	}
}
