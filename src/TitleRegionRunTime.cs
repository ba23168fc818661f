using System.Xml;
using SLTMTitleCommon;

namespace SLTMTitleRunTime
{
	/// <summary>
	/// A region of a runtime title. Unlike calls straight to IRunTime, these wrappers raise the
	/// status and stop time events on the title.
	/// </summary>
	public class TitleRegionRunTime : TitleRegionBase
	{
		public TitleRegionRunTime(TitleObject parent, XmlTextReader reader) : base(parent, reader)
		{
		}

		public void Start(int frame, int duration)
		{
			IRunTime.Start(frame, duration);
		}

		public void Stop(int stop, int duration)
		{
			newStop(stop, duration);
		}

		/// <summary>Stops the region; returns the frame at which its engine really ends it.</summary>
		public int newStop(int stop, int duration)
		{
			int realStop = IRunTime.Stop(stop, duration);
			RaiseStopTimeChanged(realStop);
			return realStop;
		}

		public void Abort(int duration)
		{
			IRunTime.Abort(duration);
		}

		/// <summary>A status that differs from the last one read raises StatusChanged.</summary>
		public SLTMRunTimeStatus Status
		{
			get
			{
				SLTMRunTimeStatus status = (SLTMRunTimeStatus)IRunTime.Status;
				if (status != _lastStatus)
				{
					SLTMRunTimeStatus oldStatus = _lastStatus;
					_lastStatus = status;
					RaiseStatusChanged(oldStatus, status);
				}
				return status;
			}
		}

		/// <summary>0 none, 1 loop, 2 loop at frame.</summary>
		public int Loopped
		{
			get { return IRunTime.Loopped; }
			set { IRunTime.Loopped = value; }
		}

		public void GetPlayInfo(out int current, out int rest, out int total, out int loop)
		{
			IRunTime.GetPlayInfo(out current, out rest, out total, out loop);
		}

		private SLTMRunTimeStatus _lastStatus = SLTMRunTimeStatus.SLTMStopped;
	}
}
