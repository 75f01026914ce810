/*
 * A static logger that sends each message to up to three places: a RichTextBox, an appended text
 * file, and the NewMessage event. Each of the four message setters formats the text separately for
 * each output using that output's date and type mark settings. Box writes and event raises are
 * passed to the UI thread with BeginInvoke when called from another thread. File appends are
 * chained as tasks so they run one after another. Subscribers to NewMessage need a synchronization
 * control, set by SynchronizeWithControl or StartWriteLogToRichTextBox, or the setters throw
 * ApplicationException.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using OxRichTextBoxCommands;

namespace OxLogger
{
	/// ****************************************************************************
	/// <summary>
	/// 	Class Log.
	/// 	Thread safety
	/// </summary>
	/// ****************************************************************************
	public static class Log
	{
		#region Events
		/// <summary>
		/// Handlers receive text already marked according to the LogToEventMessage settings.
		/// </summary>
		public delegate void NewMessageHandler(string message, Types type);
		/// <summary>
		/// Generate when new message is appeared
		/// May throw ApplicationException
		/// </summary>
		public static event NewMessageHandler NewMessage;
		 
		#endregion 

		#region LogPart structures

		/// <summary>
		/// Class describing Log To File (Headers, message color, etc.)
		/// </summary>
		public struct LogToFile
		{
			/// <summary>
			/// Internal, so outside code turns file output on and off only through
			/// StartWriteLogToFile and StopWriteLogToFile.
			/// </summary>
			internal static bool Enabled { get; set; }
			public static bool WithDateMark { get; set; }
			public static bool WithTypeMark { get; set; }
			public static string FileName { get; set; }
		}

		/// <summary>
		/// Class describing Log To Rich Text Box (Headers, message color, etc.)
		/// </summary>
		public struct LogToRichTextBox
		{
			/// <summary>
			/// Changed only by StartWriteLogToRichTextBox and StopWriteLogToRichTextBox.
			/// </summary>
			internal static bool Enabled { get; set; }
			public static bool WithDateMark { get; set; }
			public static bool WithTypeMark { get; set; }
			public static bool ColorLines { get; set; }
		}

		/// <summary>
		/// Class describing Log for Event Messages (Headers, message color, etc.)
		/// </summary>
		public struct LogToEventMessage
		{
			public static bool WithDateMark { get; set; }
			public static bool WithTypeMark { get; set; }
		}

		/// <summary>
		/// Class describing line colors for each message type
		/// </summary>
		public struct MessageColor
		{
			public static Color InfoColor { get; set; }
			public static Color WarningColor { get; set; }
			public static Color ErrorColor { get; set; }
			public static Color CriticalColor { get; set; }
		}
 		#endregion

		#region InitializeWritingProperties

		/// <summary>
		/// The box also becomes the synchronization control for NewMessage, which replaces any
		/// control set earlier with SynchronizeWithControl.
		/// </summary>
		public static void StartWriteLogToRichTextBox(RichTextBox currentRichTextBox)
		{
			_logRichTextBox = currentRichTextBox;
			LogToRichTextBox.Enabled = true;
			SynchronizeWithControl(currentRichTextBox);
		}
		
		/// <summary>
		/// Keeps the box reference, but WriteToLog stops sending text to it.
		/// </summary>
		public static void StopWriteLogToRichTextBox()
		{
			LogToRichTextBox.Enabled = false;
		}

		public static void StartWriteLogToFile(string fileName)
		{
			LogToFile.Enabled = true;
			LogToFile.FileName = fileName; 
		}

		/// <summary>
		/// A relative name such as this one is passed to StreamWriter unchanged.
		/// </summary>
		public static void StartWriteLogToFile()
		{
			StartWriteLogToFile("Log.log"); 
		}

		public static void StopWriteLogToFile()
		{
			LogToFile.Enabled = false;
		}

		public static void SynchronizeWithControl(Control synchronizationObject)
		{
			_currentSynchronizationControl = synchronizationObject;
		}

		#endregion 
		
		#region OpenFiles

		public static void OpenLogFile()
		{
			string openString;

			if (Path.IsPathRooted(LogToFile.FileName))
			{
				openString = LogToFile.FileName;
			}
			else
			{
				// A relative name is joined to the application base directory, so "Log.log" opens
				// BaseDirectory\Log.log in Notepad.
				openString = AppDomain.CurrentDomain.BaseDirectory + "\\" + LogToFile.FileName;
			}

			Process notePadProcess = new Process
			                         	{
			                         		StartInfo =
			                         			{
			                         				FileName = "notepad.exe",
			                         				Arguments = openString
			                         			}
			                         	};
			notePadProcess.Start();
		}

		#endregion

		/// <summary>
		/// Writes message with its type to every enabled output.
		/// </summary>
		/// <param name="message">String</param>
		/// <param name="type">Log.Types</param>
		private static void WriteToLog(string message, Types type)
		{
			// Each enabled output formats the message with its own marks, so the box and the file
			// can show the same message differently.
			if (LogToRichTextBox.Enabled)
			{
				WriteToRichTextBox(message, type);
			}

			if (LogToFile.Enabled)
			{
				WriteToFile(message, type);
			}
		}

		private static void WriteToFile(string message, Types type)
		{
			string fullMessage = AddMarkToMessage(message,
				type,
				LogToFile.WithDateMark,
				LogToFile.WithTypeMark);

			// The name is read now, so a later StartWriteLogToFile call does not redirect appends
			// that are already queued.
			string fileName = LogToFile.FileName;

			// The append runs on a thread-pool thread after the appends queued before it, and the
			// call returns at once; an exception from the write is not seen here.
			lock (FileLock)
			{
				// ContinueWith without options runs the next append even if the previous one
				// faulted, so one failed write does not stop the writes queued after it.
				_fileAppends = _fileAppends.ContinueWith(task => AppendMessageToFile(fullMessage, fileName), TaskScheduler.Default);
			}
		}

		private static void AppendMessageToFile(string message, string fileName)
		{
			// Appends run one at a time, each chained after the one before it by WriteToFile.
			StreamWriter sw = new StreamWriter(fileName, true);

			sw.WriteLine(message);
			sw.Close();
		}

		/// <summary>
		/// Print string with color type
		/// </summary>
		/// <param name="message">String</param>
		/// <param name="type">Log.Types</param>
		private static void WriteToRichTextBox(string message, Types type)
		{
			string fullMessage = AddMarkToMessage(message,
			                                              type,
			                                              LogToRichTextBox.WithDateMark,
			                                              LogToRichTextBox.WithTypeMark);

		    if (_logRichTextBox != null)
		    {
		        if (_logRichTextBox.InvokeRequired)
		        {
		            // BeginInvoke queues the append on the box's UI thread and returns before the
		            // text appears.
		            _logRichTextBox.BeginInvoke(AppendMessageToRichTextBoxDelegate,
		                                        new object[] {fullMessage, type});
		        }
		        else
		        {
		            AppendMessageToRichTextBox(fullMessage, type);
		        }
		    }
		    else
		    {
		        // The field starts as a new RichTextBox, so it is null here only if
		        // StartWriteLogToRichTextBox was given null.
		        throw new ApplicationException("InternalError. RichTextBox is null"); 
		    }
		}

		private static void ColorizeLine(Types type)
		{
			// With ColorLines off, or with a value outside the four enum members, no colour call
			// is made.
			if (LogToRichTextBox.ColorLines)
			{
				switch (type)
				{
					case Types.Info:
						OxRichTextBoxCommands.RtbCommands.SetLineColor(_logRichTextBox, MessageColor.InfoColor);
						break;
					case Types.Warning:
						OxRichTextBoxCommands.RtbCommands.SetLineColor(_logRichTextBox, MessageColor.WarningColor);
						break;
					case Types.Error:
						OxRichTextBoxCommands.RtbCommands.SetLineColor(_logRichTextBox, MessageColor.ErrorColor);
						break;
					case Types.Critical:
						OxRichTextBoxCommands.RtbCommands.SetLineColor(_logRichTextBox, MessageColor.CriticalColor);
						break;
				}
			}
		}

		private static void AppendMessageToRichTextBox(string message, Types type)
		{
			// ColorizeLine runs while the message is still the last line, before the newline is
			// added.
			_logRichTextBox.AppendText(message);
			ColorizeLine(type);
			_logRichTextBox.AppendText("\n");
			OxRichTextBoxCommands.RtbCommands.ScrollToEnd(_logRichTextBox);
		}

		private static void GenerateNewMessageEvent(string message, Types type)
		{
			// The marks are added even when there are no subscribers.
			message = AddMarkToMessage(message, type, LogToEventMessage.WithDateMark, LogToEventMessage.WithTypeMark);

            if (NewMessage != null)
            {
                if (_currentSynchronizationControl != null)
                {
                    if (_currentSynchronizationControl.InvokeRequired)
                    {
                        // Wrapping NewMessage in a new delegate takes the current invocation list,
                        // and every subscriber then runs on the control's UI thread.
                        _currentSynchronizationControl.BeginInvoke(new NewMessageHandler(NewMessage),
                                                                   new object[] {message, type});
                    }
                    else
                    {
                        NewMessage(message, type);
                    }
                }
                else
                {
                    // WriteToLog has already run by this point, so the message reaches the box and
                    // the file before this exception is thrown.
                    throw new ApplicationException("InternalError. CurrentSynchronizationControl is null. Use Log.SynchronizeWithControl() metod");
                }
            }
		}

		private static string AddMarkToMessage(string message, Types type, bool withDateMark, bool withTypeMark)
		{
			string markedMessage = message;
			
			if (withTypeMark)
			{
				// The type mark is added first, so the date ends up outermost, as in "[date -
				// time] [Warning ] text".
				markedMessage = AddTypeToMessage(markedMessage, type);
			}

			if (withDateMark)
			{
				markedMessage = AddDateToMessage(markedMessage);
			}

			return markedMessage;
		}

		private static string AddDateToMessage(string message)
		{
			string currentDate = DateTime.Now.ToShortDateString(),
			       currentTime = DateTime.Now.ToShortTimeString();

			// Uses the current culture's short date and short time formats.
			return String.Format("[{0} - {1}] {2}",
			                     currentDate,
			                     currentTime,
			                     message);
		}

		private static string AddTypeToMessage(string message, Types type)
		{
			string messageWithType = "[" + Convert.ToString(type);
			// PadRight(9) brings "[" plus the type name to nine characters, so "[Info" becomes
			// "[Info    ]" and "[Critical" gets no padding, which gives every mark the same width
			// of ten characters.
			messageWithType = messageWithType.PadRight(9) + "]";

			messageWithType = messageWithType + " " + message;
			return messageWithType;
		}

		#region Inner classes

		private delegate void AppendMessageToRichTextBoxHandler(string message, Types type);
		public enum Types
		{
			Info,
			Warning,
			Error,
			Critical
		}

		#endregion
		
		#region Properties for message

		public static string InfoMessage
		{
			set
			{
				// Each setter writes to the outputs first and raises the event second, so a
				// handler sees a message that has already been logged.
				WriteToLog(value, Types.Info);
				GenerateNewMessageEvent(value, Types.Info);
			}
		}

		public static string WarningMessage
		{
			set
			{
				WriteToLog(value, Types.Warning);
				GenerateNewMessageEvent(value, Types.Warning);
			}
		}

		public static string ErrorMessage
		{
			set
			{
				WriteToLog(value, Types.Error);
				GenerateNewMessageEvent(value, Types.Error);
			}
		}

		public static string CriticalMessage
		{
			set
			{
				WriteToLog(value, Types.Critical);
				GenerateNewMessageEvent(value, Types.Critical);
			}
		} 
		#endregion

		#region Privates

		/// <summary>
		/// Built once and passed to BeginInvoke so that each box write does not create a new
		/// delegate.
		/// </summary>
		private readonly static AppendMessageToRichTextBoxHandler AppendMessageToRichTextBoxDelegate =
			new AppendMessageToRichTextBoxHandler(AppendMessageToRichTextBox);

	    /// <summary>
	    /// Default settings: the file gets both marks, the box and the event get none, and line
	    /// colouring is on.
	    /// </summary>
	    static Log()
		{
			LogToFile.Enabled = false;
			LogToFile.WithDateMark = true;
			LogToFile.WithTypeMark = true;
			LogToFile.FileName = "Log.log";
		
			LogToRichTextBox.Enabled = false;
			LogToRichTextBox.WithDateMark = false;
			LogToRichTextBox.WithTypeMark = false;
			LogToRichTextBox.ColorLines = true;
			
			LogToEventMessage.WithDateMark = false;
			LogToEventMessage.WithTypeMark = false;

			MessageColor.InfoColor = Color.Black;
			MessageColor.WarningColor = Color.Blue;
			MessageColor.ErrorColor = Color.Red;
			MessageColor.CriticalColor = Color.DarkOrange;
		}

		/// <summary>
		/// Replaced by StartWriteLogToRichTextBox; the starting instance is not attached to any
		/// form.
		/// </summary>
		private static RichTextBox _logRichTextBox = new RichTextBox();
		private static readonly object FileLock = new object();
		/// <summary>
		/// The tail of the append chain; each new append continues from it, starting with a task
		/// that has already completed.
		/// </summary>
		private static Task _fileAppends = Task.CompletedTask;
		/// <summary>
		/// Null until SynchronizeWithControl or StartWriteLogToRichTextBox is called.
		/// </summary>
		private static Control _currentSynchronizationControl;
		#endregion 
	}
}
