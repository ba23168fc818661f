using System.Diagnostics;

namespace SLTMTitleCommon
{
	/// <summary>
	/// Writes the state lines of a title project to the trace and to the automation program's
	/// log, if it handed one in.
	/// </summary>
	public class TitleLog
	{
		public ISLTMTitleLog LogObject;

		public void TraceState(string state)
		{
			Trace.WriteLine(state);
			if (LogObject != null)
			{
				LogObject.TraceState(state);
			}
		}
	}
}
