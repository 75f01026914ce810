/*
 * EventArgs that carries one string, exposed as a settable property.
 */
using System;

namespace OxLogger
{
    public class StringChangedEvent : EventArgs
    {
		public string InfoString { get; set; }

		public StringChangedEvent(string infoString)
		{
			this.InfoString = infoString;
		}
	}
}
