/*
 * Echoes log messages into a RichTextBox besides the file: calls that reach the two-string Log
 * overload, including Log(string) and the params form without a level, append a timestamped line
 * before the normal file logging.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace homegrown.text
{
	/// <summary>
	/// Logger which additionally appends the log messages to a RichTextBox.
	/// </summary>
	public class RichTextLogger:Logger
	{
		#region RichTextBox
		private RichTextBox richTextBox;
		public RichTextBox RichTextBox
		{
			get{return richTextBox;}
			set{richTextBox=value;}
		}
		#endregion

		public override void Log(string msg, string userId)
		{
			// The line is appended even when the base filter then drops the message, and
			// AppendText runs on the caller's thread.
			if(richTextBox != null){
				StringBuilder appendString = new StringBuilder();
				appendString.Append(DateTime.Now.ToString());
				appendString.Append(".");
				appendString.Append(DateTime.Now.Millisecond.ToString());
				appendString.Append(" - ");
				appendString.Append(msg);
				appendString.Append(Environment.NewLine);
				string fullMessage = appendString.ToString();
				richTextBox.AppendText(fullMessage);
			}
			base.Log (msg, userId);
		}
	}
}
