/*
 * Event data holding one message string, set by the constructor and exposed read-only.
 */
using System;

namespace DABRadio
{
	public class DisplayFaultEventArgs : System.EventArgs
	{
		private string _Text;
		public DisplayFaultEventArgs(string Message)
		{
			_Text = Message;
		}
		public string DebugMessage { get { return _Text; } }
	}
}
