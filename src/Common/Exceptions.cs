using System;

namespace SLTMTitleCommon
{
	/// <summary>
	/// An error that has already been shown or logged; callers pass it on without showing it
	/// again.
	/// </summary>
	public class ProcessedException : Exception
	{
		public ProcessedException(Exception inner) : base(inner.Message, inner)
		{
		}
	}

	/// <summary>An error in a title file, with its line and column; traced when made.</summary>
	public class SLXmlException : Exception
	{
		public SLXmlException(TitleLog log, string message, Exception inner, int line, int position)
			: base(string.Format("{0} (line {1}, column {2})", message, line, position), inner)
		{
			log.TraceState(Message);
		}
	}
}
