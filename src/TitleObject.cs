/*
 * Runs a title made of several regions: it starts, stops, aborts and queries them on COM calls,
 * and combines their status, loop, timing and alpha into one answer for the whole title. Times
 * come in as seconds and are turned into frame counts with FrameRate before they reach the
 * regions. Most calls first ask an overridable On… hook, and the hook can set handled to skip the
 * default work. When a chief element is set, its 1-based ChiefElementIndex picks the region whose
 * status and timing speak for the title. The region-event handlers then make the other regions
 * stop or abort along with the chief.
 */
using System;
using System.Xml;
using SLTMTitleCommon;
using SLTMTitleCommon.Drawing;
using LogotypeLib;
using SLTitleHelperLib;
using SLTitleServerLib;
using SLTOOLKITLib;
using Win32;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace SLTMTitleRunTime
{
	/// <summary>
	/// TitleObject managed as well as the title engine
	/// </summary>
	public class TitleObject: TitleObjectBase
		, ISLTMTitleRunTime
		, ISLTMTitleRunTime2
		, ISLTMTitleRunTime3
		, ISLTMTitleRunTime4
		, ISLTMTitleCommonAlpha
		, ISLTMTitleObjectProperties
		, ISLTMTitleEnumElements
		, ISLTMTitleBackGroundNotify
	{
		#region Constructors/Destructors

		/// <summary>
		/// Create empty with parent.  Caller must provide custom property sheet, etc.
		/// </summary>
		/// <param name="parent"></param>
		public TitleObject(TitleProjectMgr parent) : base(parent)
		{
		}

		/// <summary>
		/// Releases the unmanaged resources used by the LogotypeObjectRunTime
		/// </summary>
		/// <param name="disposing">
		/// True to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// base.Dispose runs even when this object is already disposed; only the cleanup below
			// is skipped.
			if(!disposed)
			{
				try
				{
					if(disposing)
					{
						// abort it
						ManualResetEvent evtBlock = new ManualResetEvent(false);
						// The event is local and never signalled, so WaitOne only pauses up to one
						// second after the abort request before teardown goes on.
						if(Status == SLTMRunTimeStatus.SLTMRunning)
						{
							Abort(0);
							evtBlock.WaitOne(1000);
						}
						evtBlock.Close();
						// properties form
						if (_form != null)
						{
							// The handler is detached before Close so that PropertiesForm_Closed
							// does not run again on a form this method is already disposing.
							_form.Closed -= new EventHandler(PropertiesForm_Closed);
							_form.Close();
							_form.Dispose();
							_form = null;
						}
					}
					// ignore errors here
					this.DisposeTitlingEngine(disposing);
				}
				catch
				{
				}
			}
			base.Dispose (disposing);
		}
		#endregion // Constructors/Destructors

		protected override TitleRegionBase DeserializeRegion(XmlTextReader reader)
		{
			return new TitleRegionRunTime(this, reader);
		}

		#region public methods: title engine management

		/// <summary>
		/// Checks that the target has the project's frame size, then lets the base class set up the
		/// regions. A null iTitleServerTarget passes the null check; only the title target and the
		/// resource holder are required.
		/// </summary>
		public void SetTitlingEngine(
			ISLTitleServerTarget iTitleServerTarget
			, ISLTitleTarget iTitleTarget
			, ISLResourceHolder iResourceHolder)
		{
			if (iTitleTarget == null || iResourceHolder == null)
			{
				throw new NullReferenceException();
			}
			try
			{
				// these assertions assure that the target is the same shape as the project.
				CTargetParams pars = iTitleTarget.GetTargetParams();
				// A size mismatch is raised as an ExternalException, so the general catch below
				// handles it with a warning box.
				if (pars.m_DX != DX || pars.m_DY != DY)
				{
					string msg = ExtendedInterface.Localization.LocalizationManager.Inst.Format(
						typeof(TitleProjectBase)
						, "InvalidTargetParam"
						, Environment.NewLine
						, DX, DY, pars.m_DX, pars.m_DY);
					throw new System.Runtime.InteropServices.ExternalException(msg);
				}

				// call the base class
				base.InitRegions(iTitleServerTarget, iResourceHolder);
			}
			catch(SLTMTitleCommon.ProcessedException)
			{
				// A ProcessedException has already been reported, so the engine is only released
				// and the exception is passed on unchanged.
				DisposeTitlingEngine(true);
				throw;
			}
			catch(Exception ex)
			{
				DisposeTitlingEngine(true);
				// Items is cleared, so if the user chooses to continue, the title stays loaded
				// with no regions and later calls act on an empty list.
				Items.Clear();
				DialogResult result = WarningBox.Show(ex, Name, WarningBox.MessageType.ContinueStop);
				if(result == DialogResult.No)
				{
					throw new ProcessedException(ex);
				}
			}
		}

		/// <summary>
		/// Errors from UninitRegions are swallowed, so Dispose and the failure paths of
		/// SetTitlingEngine can always finish their cleanup.
		/// </summary>
		private void DisposeTitlingEngine(bool disposing)
		{
			try
			{
				UninitRegions(disposing);
			}
			catch {}
		}
		#endregion // public methods: title engine management

		#region ISLTMTitleRunTime
		/// <summary>
		/// this is the runtime title object
		/// </summary>
		public void Start(double tStart, double tDuration)
		{
			SLTMRunTimeStatus status = Status;
			if (SLTMRunTimeStatus.SLTMStopped != status)
			{
				throw new System.Runtime.InteropServices.COMException(
					ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(TitleObject), "MustBeStopped"));
			}
			// Rounds the start away from zero to a whole frame. At 25 fps, 1.5 s gives ceil(37.5)
			// = 38 and −1.5 s gives −38. The duration below is truncated instead, so 2.99 s gives
			// 74 frames.
			int nStart = (int)System.Math.Ceiling(Math.Abs(tStart) * FrameRate) * Math.Sign(tStart);

			// _lastDuration is kept so the chief-propagation handlers can pass the same duration
			// on to the other regions later.
			_lastDuration = (int)(tDuration * FrameRate);
			bool handled = false;
			OnStart(tStart, tDuration, ref handled);
			if (handled)
			{
				return;
			}

			try
			{
				// Every region gets the same start frame and duration, and the first failure stops
				// the loop and becomes a COMException.
				foreach(TitleRegionRunTime region in Items)
				{
					region.Start(nStart, _lastDuration);
				}
			}
			catch(Exception ex)
			{
				throw new COMException(ex.Message, ex);
			}
		}

		/// <summary>
		/// this is the runtime stop title object functions
		/// to stop the running title object
		/// </summary>
		public void Stop(double tStop, double tDuration)
		{
			bool handled = false;
			SLTMRunTimeStatus status = Status;// this is the runtime title object
			if (SLTMRunTimeStatus.SLTMStarting != status && SLTMRunTimeStatus.SLTMRunning != status)
			{
				throw new System.Runtime.InteropServices.COMException(
					ExtendedInterface.Localization.LocalizationManager.Inst.GetString(typeof(TitleObject), "MustBeRunning"));
			}
			// Uses the same away-from-zero frame rounding as Start.
			int nStop = (int)System.Math.Ceiling(Math.Abs(tStop) * FrameRate) * Math.Sign(tStop);
			_lastDuration = (int)(tDuration * FrameRate);

			OnStop(tStop, tDuration, ref handled);
			if (handled)
			{
				return;
			}

			try
			{
				// A single region is stopped directly, whatever its current status.
				if(Items.Count == 1)
				{
					// shortcut
					TitleRegionRunTime region = (TitleRegionRunTime)Items[0];
					region.Stop(nStop, _lastDuration);
				}
				else	// Items.Count > 1
				{
					// we first check to see whether there is a chief index available
					//
					if(!ChiefPresent)
					{
						// Without a chief, only regions that are starting or running are stopped,
						// so finished or stopped regions are not disturbed.
						foreach(TitleRegionRunTime region in Items)
						{
							SLTMRunTimeStatus s = region.Status;
							if (s == SLTMRunTimeStatus.SLTMStarting 
								|| s == SLTMRunTimeStatus.SLTMRunning)
							{
								region.Stop(nStop, _lastDuration);
							}
						}
					}
					else
					{
						// The chief's newStop works out the stop frame, and StopAll gives that
						// frame to every region except the chief.
						int newStop = ((TitleRegionRunTime)Items[(int)ChiefElementIndex - 1]).newStop(nStop, _lastDuration);
						StopAll(newStop, _lastDuration);
					}
				}
			}
			catch(Exception ex)
			{
				throw new COMException(ex.Message, ex);
			}
		}

		public void Abort(double tDuration)
		{
			_lastDuration = (int)(tDuration * FrameRate);
			bool handled = false;
			OnAbort(tDuration, ref handled);
			if (handled)
			{
				return;
			}
			
			// Each region is aborted on its own, and a failing region does not keep the others
			// from being aborted.
			foreach(TitleRegionRunTime region in Items)
			{
				try
				{
					region.Abort(_lastDuration);
				}
				catch {}
			}
		}

		/// <summary>
		/// Merges the region statuses. The value −1 means unknown and is returned for an empty
		/// title or when any region reports it. A paused region makes the whole title paused.
		/// Otherwise the numerically highest status wins, except that a Finished total is not
		/// replaced by Stopped. A chief region's status then overrides the merged value.
		/// </summary>
		public SLTMRunTimeStatus Status
		{
			get
			{
				bool handled = false;
				SLTMRunTimeStatus retStat = OnGetStatus(ref handled);
				if (handled)
				{
					return retStat;
				}

				retStat = (SLTMRunTimeStatus)(-1);
				if (Items.Count == 0)
				{
					return retStat;
				}
				
				try
				{
					retStat = (SLTMRunTimeStatus)(-1);
					SLTMRunTimeStatus regionStat;
					foreach(TitleRegionRunTime region in Items)
					{
						regionStat = region.Status;
						if (regionStat == (SLTMRunTimeStatus)(-1))
						{
							return (SLTMRunTimeStatus)(-1);
						}
						else if(regionStat == SLTMRunTimeStatus.SLTMPaused)
						{	// as long as one region is paused, the title should be paused
							return SLTMRunTimeStatus.SLTMPaused;
						}
						else	// aggregates all regions to one status value
						{
							SLTMRunTimeStatus highestStat = (SLTMRunTimeStatus)System.Math.Max((int)retStat, (int)regionStat);
							if ((retStat != SLTMRunTimeStatus.SLTMFinished) 
								|| (highestStat != SLTMRunTimeStatus.SLTMStopped))
							{
								retStat = highestStat;
							}
						}
					}

					// The chief override is applied only after the loop, so an unknown or paused
					// region still returns early before it.
					if(ChiefPresent)
					{
						retStat = ((TitleRegionRunTime)Items[(int)ChiefElementIndex - 1]).Status;
					}
				}
				catch
				{
					retStat = (SLTMRunTimeStatus)(-1);
				}
				return retStat;
			}
		}

		public string TaskFileMask
		{
			get { return GetTaskFilter(); }
		}

		public string TaskFileName
		{
			get { return FileName; }
		}

		public void LoadTask(string fileName)
		{
			// A null name is stored as an empty string, so FileName is never set to null here.
			if (fileName == null)
			{
				fileName = "";
			}
			this.FileName = fileName;
		}

		/// <summary>
		/// Without a chief, the per-region values are folded into bits: 1 sets bit 2, 2 sets bit 4,
		/// anything else sets bit 1. The title counts as looped if any region reports 1, or if
		/// every region reports 2. For example {0,2} gives 5 and false, {2,2} gives 4 and true,
		/// {0,1} gives 3 and true, and no regions gives 0 and false.
		/// </summary>
		public bool Loopped
		{
			get 
			{
				bool handled = false;
				bool retStat = OnGetLoopped(ref handled);
				if (handled)
				{
					return retStat;
				}

				if(!ChiefPresent)
				{
					int loopRet = 0;
					foreach(TitleRegionRunTime region in Items)
					{
						switch (region.Loopped)
						{
							case 1: 
								loopRet |= 2;
								break;
							case 2: 
								loopRet |= 4;
								break;
							default: 
								loopRet |= 1;
								break;
						}
					}
					return ((loopRet & 2) != 0) || (loopRet == 4);
				}
				else	
				{ 
					TitleRegionRunTime chiefRegion = Items[(int)ChiefElementIndex - 1] as TitleRegionRunTime;
					return chiefRegion.Loopped != 0;
				} 
			}
			set
			{
				// The setter writes only 0 or 1 to each region, so it never sets the value 2.
				foreach(TitleRegionRunTime region in Items)
				{
					region.Loopped = value ? 1 : 0;
				}
			}
		}

		/// <summary>
		/// Turns the error code from GetTaskInfoNew into an exception: E_TITLE_FIRST becomes code
		/// 1, other COM codes pass through, and any other exception becomes E_FAIL. Any non-zero
		/// code, including 1, is thrown as a COMException.
		/// </summary>
		public double GetTaskInfo(string fileName, out bool loop)
		{
			uint hr = 0;
			string errorMsg = string.Empty;
			loop = false;
			double ret = 0;
			try
			{
				ret = GetTaskInfoNew(fileName, out loop, out hr, out errorMsg);
			}
			catch(System.Runtime.InteropServices.ExternalException ex)
			{
				if (ex.ErrorCode == E_TITLE_FIRST)
				{
					hr = 1;
				}
				else
				{
					hr = (uint) ex.ErrorCode;
				}
				errorMsg = ex.Message;
			}
			catch(Exception ex)
			{
                hr = E_FAIL;
				errorMsg = ex.Message;
			}
			if (hr != 0)
			{
				throw new COMException(errorMsg, (int) hr);
			}
			return ret;
}

        public double GetTaskInfoNew(string fileName, out bool loop, out uint hr, out string errorMsg)
		{
			EMediaPresent mediaPresent;	// ignore
			return GetTaskInfoEx(fileName, out loop, out hr, out errorMsg, out mediaPresent);
		}

        /// <summary>
        /// Never throws for ordinary failures; errors are reported through hr and errorMsg, and
        /// mediaPresent defaults to both media when the region does not supply it.
        /// </summary>
        public double GetTaskInfoEx(string fileName, out bool loop, out uint hr, out string errorMsg, out EMediaPresent mediaPresent)
		{
			hr = 0;
			errorMsg = string.Empty;
			loop = false;
			double dRet = 0;
			mediaPresent = EMediaPresent.VIDEO_BOTH_MEDIA;
			bool handled = false;

			try
			{
				double duration = 0;
				dRet = OnGetTaskInfo(fileName, ref loop , ref duration, ref handled);
				if (handled)
				{
					return dRet;
				}
				TitleRegionBase chiefRegion = GetChiefRegionForTask(fileName);
				if (chiefRegion != null)
				{
					int totalDuration, restDuration, allDuration;
					totalDuration = 0;
					restDuration = 0;
					allDuration = 0;
					try
					{
						// The newer interface is used when the region's COM object offers it,
						// because only GetTaskInfoEx2 also returns the media-present value.
						ISLTMTitleRunTime6 titleComObject = chiefRegion.TitleComObject as ISLTMTitleRunTime6;
						if(titleComObject == null)
						{
							chiefRegion.IRunTime.GetTaskInfoEx(
								fileName
								, (ETaskType)(-1)
								, out restDuration, out totalDuration
								, out allDuration);
						}
						else
						{
							titleComObject.GetTaskInfoEx2(fileName
								, (ETaskType)(-1)
								, out restDuration, out totalDuration
								, out allDuration, out mediaPresent);
						}
					}
					catch(System.Runtime.InteropServices.ExternalException ex)
					{
						if (ex.ErrorCode == E_TITLE_FIRST)
						{
							hr = 1;
						}
						else
						{
							hr = E_FAIL;
						}
						errorMsg = ex.Message;
					}

					// After a failed query these still run, with the durations left at 0: loop
					// becomes false and the result becomes 0.
					loop = restDuration != 0;
					// Frame counts from the region are turned into seconds by dividing by
					// FrameRate.
					dRet = totalDuration / FrameRate;
					duration = allDuration / FrameRate;
				}
				else
				{
					// When no chief region is found for the file, the base class's check fills in
					// the same outputs.
					CheckAndGetTaskInfo(fileName, ref loop, ref hr, ref errorMsg, ref dRet);
				}
			}
			catch(Exception ex)
			{
				hr = E_FAIL;
				errorMsg = ex.Message;
			}
			return dRet;
		}

		public void GetPlayInfo(out double currTime, out double restTime, out double allDuration, out bool loopped)
		{
			bool handled = false;
			currTime = restTime = allDuration = 0;
			loopped = false;
			OnGetPlayInfo(ref currTime, ref restTime, ref allDuration, ref loopped, ref handled);
			if (handled)
			{
				return;
			}
			// Without a chief, currTime ends up as the last region's value, because each pass
			// overwrites it.
			if (!ChiefPresent)
			{
				double loopAtFrameRestTime = 0;
				double loopAtFrameDuration = 0;
				loopped = false;
				int iLoopped = 0;
				bool anyNotLoopAtFrame = false;
				foreach(TitleRegionRunTime region in Items)
				{
					int currentTime = 0;
					int restTimeInThisRegion = 0;
					int allDurationInThisRegion = 0;
					int loopedInThisRegion;
					region.GetPlayInfo(out currentTime, out restTimeInThisRegion, out allDurationInThisRegion, 
						out loopedInThisRegion);
					currTime = currentTime / FrameRate;
					// Regions reporting 2 are tracked separately, so their times only count when
					// no region reports anything else.
					if (loopedInThisRegion == 2)//loopatframe
					{
						loopAtFrameRestTime = Math.Max(loopAtFrameRestTime, restTimeInThisRegion/FrameRate);
						loopAtFrameDuration = Math.Max(loopAtFrameDuration, allDurationInThisRegion/FrameRate);
					}
					else
					{
						anyNotLoopAtFrame = true;
						restTime = Math.Max(restTime, restTimeInThisRegion/FrameRate);
						allDuration = Math.Max(allDuration, allDurationInThisRegion/FrameRate);
					}
					iLoopped |= (loopedInThisRegion == 2) ? 4 : 
						(loopedInThisRegion == 1) ? 2 : 1;
				}

				// Applies the same looped rule as the Loopped property: any region reporting 1, or
				// all regions reporting 2.
				loopped = ((iLoopped & 2) !=0) || 
					iLoopped == 4;
				if (!anyNotLoopAtFrame)
				{
					restTime = loopAtFrameRestTime;
					allDuration = loopAtFrameDuration;
				}
				return;
			}

			// With a chief, all four values come from the chief region alone, and any non-zero
			// loop value counts as looped.
			TitleRegionRunTime chiefRegionRunTime = Items[(int)ChiefElementIndex-1] as TitleRegionRunTime;
			int cur, rest, total, loop;
			chiefRegionRunTime.GetPlayInfo(out cur, out rest, out total, out loop);
			currTime = cur / FrameRate;
			restTime = rest / FrameRate;
			allDuration = total / FrameRate;
			loopped = loop != 0;
		}

		#endregion // ISLTMTitleRunTime

		#region ISLTMTitleCommonAlpha
		public int Alpha
		{
			get
			{
				// Returns the alpha of the first region that has an alpha interface, or maxAlpha
				// (255) when there is none.
				int alpha = maxAlpha;
				foreach(TitleRegionRunTime region in Items)
				{
					if (region.ICommonAlpha != null)
					{
						alpha = region.ICommonAlpha.Alpha;
						break;
					}
				}
				return alpha;
			}
			set
			{
				// Values outside 0–255 are rejected before any region is changed, so no region is
				// left half-updated.
				if (value < minAlpha || value > maxAlpha)
				{
					string paramName = "Alpha";
					string msg = ExtendedInterface.Localization.LocalizationManager.Inst.Format(
						typeof(TitleObject)
						, "InvalidRange"
						, Environment.NewLine
						, paramName, minAlpha, maxAlpha, value);
					throw new ArgumentOutOfRangeException(paramName, value, msg);
				}
				foreach(TitleRegionRunTime region in Items)
				{
					if (region.ICommonAlpha != null)
					{
						region.ICommonAlpha.Alpha = value;
					}
				}
			}
		}

		public void Interpolate(double tStart, double tDuration, int toAlpha)
		{
			if (toAlpha < minAlpha || toAlpha > maxAlpha)
			{
				string paramName = "Alpha";
				string msg = ExtendedInterface.Localization.LocalizationManager.Inst.Format(
					typeof(TitleObject)
					, "InvalidRange"
					, Environment.NewLine
					, paramName, minAlpha, maxAlpha, toAlpha);
				throw new ArgumentOutOfRangeException(paramName, toAlpha, msg);
			}

			// Both times are truncated to whole frames, unlike Start, which rounds the start up.
			int startFrame = (int)(tStart * FrameRate);
			int durationFrames = (int)(tDuration * FrameRate);

			foreach(TitleRegionRunTime region in Items)
			{
				if(region.ICommonAlpha != null)
				{
					region.ICommonAlpha.Interpolate(startFrame, durationFrames, toAlpha);
				}
			}
		}
		#endregion // ISLTMTitleCommonAlpha
		#region IEditorDlg
		/// <summary>
		/// Shows a modal editor. It does nothing while the modeless editor from Show is open, and
		/// any exception from the dialog is swallowed.
		/// </summary>
		public void ShowDialog(IntPtr hwnd)
		{
			if(_form != null)
			{
				return; // only allow 1 editing at a time
			}
			try
			{
				using(PropertiesForm form = new PropertiesForm(this))
				{
					form.FormBorderStyle = FormBorderStyle.Sizable;
					form.MinimizeBox = false;
					if(hwnd == System.IntPtr.Zero)
					{
						form.ShowDialog();
					}
					else
					{
						form.ShowDialog(Control.FromHandle(hwnd));
					}
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Keeps at most one modeless editor. A second call brings the open one to the front. The
		/// lock guards _form against PropertiesForm_Closed.
		/// </summary>
		public void Show(IntPtr hwnd)
		{
			lock(this)
			{
				if(_form == null)
				{
					_form = new PropertiesForm(this);
					_form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
					_form.Closed += new EventHandler(PropertiesForm_Closed);
					_form.Show();
				}
				else
				{
					_form.Activate();
				}
			}
		}

		/// <summary>
		/// Clears _form when the modeless editor closes, so the next Show builds a new one and
		/// ShowDialog is allowed again.
		/// </summary>
		private void PropertiesForm_Closed(object sender, EventArgs e)
		{
			try
			{
				lock(this)
				{
					if(_form != null)
					{
						_form.Closed -= new EventHandler(PropertiesForm_Closed);
						_form.Dispose();
					}
					_form = null;
				}
			}
			catch {}
		}
		#endregion // IEditorDlg

		#region protected overridables
		/// <summary>
		/// Passes a new stop time of the chief element on to all other elements.
		/// </summary>
		/// <param name="e">the region and its new stop time</param>
		protected override void RegionStopTimeChangedEvent(TitleRegionBase.StopTimeChangedEventArgs e)
		{
			base.RegionStopTimeChangedEvent (e);
			int regionIndex = Items.IndexOf(e.region);
			// Only a stop-time change on the chief (its 1-based index minus one) is passed on to
			// the other regions.
			if(regionIndex != -1 && regionIndex == this.ChiefElementIndex - 1)
			{
				this.StopAll(e.NewStopTime, _lastDuration);
			}
		}

		/// <summary>
		/// Stops every region except the chief at the given frame. Errors from one region are
		/// ignored so the rest are still stopped.
		/// </summary>
		private void StopAll(int stopTime, int duration)
		{
			int iChief = (int)(ChiefElementIndex-1);
			for(int i=0; i<Items.Count; i++)
			{
				if(i != iChief)
				{
					try
					{
						Items[i].IRunTime.Stop(stopTime, duration);
					}
					catch
					{}
				}
			}
		}
		#endregion // protected overridables

		#region protected event handling

		/// <summary>
		/// If the chief element gets stopped after running or finishing, all
		/// the other elements are aborted; if it starts running, all the other
		/// elements are told to stop where the chief element ends.
		/// </summary>
		/// <param name="e">the region and its old and new status</param>
		protected override void RegionStatusChangedEvent(TitleRegionBase.StatusChangedEventArgs e)
		{
			base.RegionStatusChangedEvent (e);
			
			// we need to abort non chief regions
			if (e.OldStatus == SLTMRunTimeStatus.SLTMRunning || e.OldStatus == SLTMRunTimeStatus.SLTMFinished)
			{
				// A region that goes from running or finished to stopped always returns here. Only
				// the chief's stop also aborts the others at once.
				if (e.NewStatus == SLTMRunTimeStatus.SLTMStopped)
				{
					int regionIndex = Items.IndexOf(e.region);
					if (regionIndex != -1 && regionIndex + 1 == ChiefElementIndex)
					{
						int iChief = (int)(ChiefElementIndex-1);
                        for (int i = 0; i < Items.Count; i++)
						{
							if(i != iChief)
							{
								try
								{
                                    Items[i].IRunTime.Abort(0);
								}
								catch
								{}
							}
						}
					}
					return;
				}
			}
			// When the chief starts running, the other regions are told to stop one frame after
			// its end.
			if (e.NewStatus == SLTMRunTimeStatus.SLTMRunning)
			{
				int regionIndex = Items.IndexOf(e.region);
				if (regionIndex != -1 && regionIndex + 1 == ChiefElementIndex)
				{
					// all the non-chief regions have to stop
					// where the chief ends
					int curr;
					int rest;
					int total;
					int loop;
					try
					{
						e.region.IRunTime.GetPlayInfo(out curr, out rest, out total, out loop);
						// Only a non-looping chief with a known length sets an end frame. For
						// example, curr 10 and rest 40 give stop frame 51.
						if (loop == 0 && total != 0)
						{
							int iStop = curr+rest+1;
							// all other regions should stop at the next frame
							int iChief = (int)ChiefElementIndex-1;
							for(int j=0; j<Items.Count; j++)
							{
								if(j != iChief)
								{
									try
									{
										Items[j].IRunTime.Stop(iStop, _lastDuration); // don't want to raise another event
									}
									catch
									{}
								}
							}
						}
					}
					catch {}
				}
			}
		}

		#endregion // protected event handling
		#region ISLTMTitleEnumElements

		/// <summary>
		/// Element count, name and wrapper are read straight from Items by a 0-based index, so an
		/// out-of-range index throws from the list.
		/// </summary>
		int ISLTMTitleEnumElements.NumObjects
		{
			get { return this.Items.Count; }
		}

		string ISLTMTitleEnumElements.GetName(int index)
		{
			// there's no TRY here because
			// it's easier to leave the semantics one layer up...
			return this.Items[index].Name;
		}

		object ISLTMTitleEnumElements.GetElement(int index)
		{
			// Each call wraps the region's script wrapper in a new SLTMTitleElement.
			return new SLTMTitleElement(this.Items[index].ScriptWrapper);
		}
		#endregion // ISLTMTitleEnumElements

		#region ISLTMTitleBackGroundNotify Members

		/// <summary>
		/// Errors from the hook are swallowed, and a failure counts as not needing notification.
		/// </summary>
		bool SLTMTitleCommon.ISLTMTitleBackGroundNotify.NeedNotify()
		{
			try
			{
				return OnNeedBackGroundNotify();
			}
			catch
			{
			}

			return false;
		}

		void SLTMTitleCommon.ISLTMTitleBackGroundNotify.OnBackGroundNotify(string info)
		{
			try
			{
				OnBackGroundNotify(info);
			}
			catch
			{
			}
		}

		#endregion

		#region private data
		private const int minAlpha = 0;
		private const int maxAlpha = 255;
		/// <summary>
		/// Compared with ExternalException.ErrorCode in the task-info methods, where it is mapped
		/// to result code 1.
		/// </summary>
		private const int E_TITLE_FIRST = unchecked((int)0x80042000);
		/// <summary>
		/// The standard COM generic-failure HRESULT, used for any other task-info failure.
		/// </summary>
		private const uint E_FAIL = 0x80004005;
		/// <summary>
		/// Frame count of the duration given to the last Start, Stop or Abort, reused when the
		/// chief's changes are passed on to other regions.
		/// </summary>
		private int _lastDuration;
		/// <summary>
		/// The modeless properties editor, or null; it is shared by Show, ShowDialog,
		/// PropertiesForm_Closed and Dispose.
		/// </summary>
		private PropertiesForm _form;
		#endregion // private data
	}
}
