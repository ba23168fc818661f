/*
 * Base of one title. It reads a PropertyOne element and its Region children, connects each region
 * to a board engine, and pushes the title's task file to the engines. When a chief region is set,
 * only the chief's engine gets the task; otherwise every connected region's engine gets it.
 * Regions report status and stop-time changes back through Raise, which dispatches to overridable
 * handlers. Script event hooks handle nothing and only trace their own name when the project's
 * DebugScript is on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using ExtendedInterface.Localization;
using SLTitleHelperLib;
using SLTitleServerLib;
using SLTOOLKITLib;

namespace SLTMTitleCommon
{
	/// <summary>
	/// One title of a project: its regions, its task file and its script events.
	/// </summary>
	public abstract class TitleObjectBase : IDisposable
	{
		protected TitleObjectBase(TitleProjectBase parent)
		{
			_parent = parent;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			disposed = true;
		}

		public string Name { get; set; }
		public List<TitleRegionBase> Items = new List<TitleRegionBase>();
		public int DX
		{
			get { return _parent.DX; }
		}
		public int DY
		{
			get { return _parent.DY; }
		}
		public double FrameRate
		{
			get { return _parent.FrameRate; }
		}
		/// <summary>1-based index of the region that leads the others; 0 for none.</summary>
		public uint ChiefElementIndex { get; set; }
		public bool ChiefPresent
		{
			// ChiefElementIndex is 1-based. With 2 regions, 1 and 2 count as present, while 0 and
			// 3 mean no chief.
			get { return ChiefElementIndex >= 1 && ChiefElementIndex <= Items.Count; }
		}

		/// <summary>
		/// The task file; the chief region's engine plays it, or every region's engine without a
		/// chief.
		/// </summary>
		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				// Only regions with a live engine receive the task. Before InitRegions connects
				// them, IRunTime is null, so assigning here loads nothing.
				TitleRegionBase chief = GetChiefRegionForTask(value);
				foreach (TitleRegionBase region in Items)
				{
					if (region.IRunTime != null && (chief == null || region == chief))
					{
						region.IRunTime.LoadTask(value);
					}
				}
			}
		}

		/// <summary>Reads a PropertyOne element and its regions.</summary>
		public void Deserialize(XmlTextReader reader)
		{
			Name = reader.GetAttribute("Name");
			string chief = reader.GetAttribute("ChiefElementIndex");
			if (chief != null)
			{
				// A non-numeric value such as 'x' makes uint.Parse throw FormatException while the
				// element is read. The load tests expect that failure to surface with the
				// PropertyOne element's line and column.
				ChiefElementIndex = uint.Parse(chief, CultureInfo.InvariantCulture);
			}
			string task = reader.GetAttribute("TaskFile");
			if (task != null)
			{
				// The task path is made relative to the folder of the title file being loaded. For
				// example, TaskFile news.txt beside titles/a.xml resolves to news.txt in the full
				// path of titles. The backing field is set directly, because the engines do not
				// exist yet.
				_fileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(TitleProperties.TitlePropertySpecFileName.DestinationFileName)), task);
			}
			// An empty element such as <PropertyOne/> has no end tag, so reading on would consume
			// the following siblings.
			if (reader.IsEmptyElement)
			{
				return;
			}
			// Any end element stops the loop, so each Region must be an empty element or be read
			// to its end by DeserializeRegion. Otherwise its own end tag would end the title
			// early.
			while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Region")
				{
					Items.Add(DeserializeRegion(reader));
				}
			}
		}

		protected abstract TitleRegionBase DeserializeRegion(XmlTextReader reader);

		/// <summary>Connects each region to its engine and hands on the task file.</summary>
		protected void InitRegions(ISLTitleServerTarget iTitleServerTarget, ISLResourceHolder iResourceHolder)
		{
			foreach (TitleRegionBase region in Items)
			{
				region.Connect(iTitleServerTarget, iResourceHolder);
			}
			// An empty name means no task was given; the engines then keep a length of 0 and run
			// until stopped.
			if (_fileName.Length != 0)
			{
				// Assigning the property rather than the field sends the task to the engines that
				// Connect has just created.
				FileName = _fileName;
			}
		}

		protected void UninitRegions(bool disposing)
		{
			foreach (TitleRegionBase region in Items)
			{
				region.Disconnect();
			}
		}

		public string GetTaskFilter()
		{
			return LocalizationManager.Inst.GetString(typeof(TitleProjectBase), "TaskFilter");
		}

		public TitleRegionBase GetChiefRegionForTask(string fileName)
		{
			// Converts the 1-based index to a list position. fileName is not used in the choice.
			return ChiefPresent ? Items[(int)ChiefElementIndex - 1] : null;
		}

		/// <summary>Without a chief: the longest task of the regions' engines.</summary>
		public void CheckAndGetTaskInfo(string fileName, ref bool loop, ref uint hr, ref string errorMsg, ref double seconds)
		{
			try
			{
				// Opening and closing the file first turns a missing or locked task into hr E_FAIL
				// plus a message, instead of an engine error.
				File.OpenRead(fileName).Close();
			}
			catch (Exception ex)
			{
				hr = E_FAIL;
				errorMsg = ex.Message;
				return;
			}
			foreach (TitleRegionBase region in Items)
			{
				int rest, total, all;
				region.IRunTime.GetTaskInfoEx(fileName, (ETaskType)(-1), out rest, out total, out all);
				// total is in frames, so dividing by FrameRate gives seconds; for example, 50
				// frames at 25 fps is 2 s. seconds holds the caller's starting value, and only a
				// longer task raises it. loop is taken from that task, where a non-zero rest means
				// it repeats.
				if (total / FrameRate > seconds)
				{
					seconds = total / FrameRate;
					loop = rest != 0;
				}
			}
		}

		#region script events
		// This runtime has no script engine: no event is handled; with DebugScript on each call is
		// traced.
		protected virtual void OnStart(double tStart, double tDuration, ref bool handled)
		{
			TraceScript("OnStart");
		}

		protected virtual void OnStop(double tStop, double tDuration, ref bool handled)
		{
			TraceScript("OnStop");
		}

		protected virtual void OnAbort(double tDuration, ref bool handled)
		{
			TraceScript("OnAbort");
		}

		protected virtual SLTMRunTimeStatus OnGetStatus(ref bool handled)
		{
			TraceScript("OnGetStatus");
			// -1 is the enum's unknown status, and handled stays false.
			return (SLTMRunTimeStatus)(-1);
		}

		protected virtual bool OnGetLoopped(ref bool handled)
		{
			TraceScript("OnGetLoopped");
			return false;
		}

		protected virtual double OnGetTaskInfo(string fileName, ref bool loop, ref double duration, ref bool handled)
		{
			TraceScript("OnGetTaskInfo");
			return 0;
		}

		protected virtual void OnGetPlayInfo(ref double currTime, ref double restTime, ref double allDuration, ref bool loopped, ref bool handled)
		{
			TraceScript("OnGetPlayInfo");
		}

		protected virtual bool OnNeedBackGroundNotify()
		{
			TraceScript("OnNeedBackGroundNotify");
			return false;
		}

		protected virtual void OnBackGroundNotify(string info)
		{
			TraceScript("OnBackGroundNotify");
		}

		private void TraceScript(string hook)
		{
			// The traced line is "Name: hook", for example "Clock: OnAbort", which the load tests
			// look for.
			if (_parent.DebugScript)
			{
				_parent.TitleLog.TraceState(Name + ": " + hook);
			}
		}
		#endregion // script events

		#region region events
		protected virtual void RegionStatusChangedEvent(TitleRegionBase.StatusChangedEventArgs e)
		{
		}

		protected virtual void RegionStopTimeChangedEvent(TitleRegionBase.StopTimeChangedEventArgs e)
		{
		}

		/// <summary>
		/// Called by TitleRegionBase's RaiseStatusChanged and RaiseStopTimeChanged, so subclasses
		/// see region events through the virtual handlers.
		/// </summary>
		internal void Raise(TitleRegionBase.StatusChangedEventArgs e)
		{
			RegionStatusChangedEvent(e);
		}

		internal void Raise(TitleRegionBase.StopTimeChangedEventArgs e)
		{
			RegionStopTimeChangedEvent(e);
		}
		#endregion // region events

		protected bool disposed;
		private const uint E_FAIL = 0x80004005;
		private readonly TitleProjectBase _parent;
		/// <summary>
		/// Starts as "" so that InitRegions can test Length when the title had no TaskFile
		/// attribute.
		/// </summary>
		private string _fileName = "";
	}
}
