using System;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
	public class UpdateEventArgs : EventArgs
	{
		/// <summary>
		/// The exception argument is not stored.
		/// </summary>
		public UpdateEventArgs(bool errorOccur, Exception exception)
		{
			this.ErrorOccur = errorOccur;
		}

		public bool ErrorOccur { get; set; }
	}
}
