/*
 * Event arguments that pair an error flag with an exception; the constructor sets both, and
 * callers can overwrite either afterwards.
 */
using System;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
	public class UpdateEventArgs : EventArgs
	{
		public UpdateEventArgs(bool errorOccur, Exception exception)
		{
			this.ErrorOccur = errorOccur;
			this.Exception = exception;
		}

		public bool ErrorOccur { get; set; }

		public Exception Exception { get; set; }
	}
}
