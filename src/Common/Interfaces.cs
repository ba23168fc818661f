/*
 * Declares the contracts between the automation program and the title runtime. Manager interfaces
 * load a title file onto a board by index, by index and target GUID, or by a target object,
 * optionally with a z-order base. They then enumerate the titles and hand out each title's runtime
 * interface. The numbered title interfaces (2, 3, 4) add richer task and play queries beside the
 * base Start/Stop/Status contract. Warning, security and script-debug interfaces set up logging,
 * licensing and tracing before a load.
 */
using System;
using LogotypeLib;

namespace SLTMTitleCommon
{
	/// <summary>
	/// The status of a title or region; -1 is unknown. Higher values win when regions are added
	/// up.
	/// </summary>
	public enum SLTMRunTimeStatus
	{
		/// <summary>
		/// Values 0 to 3 match the region engine's int Status (0 finished, 1 stopped, 2 starting, 3
		/// running), which TitleRegionRunTime casts straight to this enum. SLTMPaused is 4.
		/// </summary>
		SLTMFinished = 0,
		SLTMStopped,
		SLTMStarting,
		SLTMRunning,
		SLTMPaused
	}

	/// <summary>The log that the automation program hands in with SetLogObject.</summary>
	public interface ISLTMTitleLog
	{
		void TraceState(string state);
	}

	public interface ISLTMTitleRunTime
	{
		void Start(double tStart, double tDuration);
		void Stop(double tStop, double tDuration);
		void Abort(double tDuration);
		SLTMRunTimeStatus Status { get; }
		string TaskFileMask { get; }
		string TaskFileName { get; }
		void LoadTask(string fileName);
		bool Loopped { get; set; }
		double GetTaskInfo(string fileName, out bool loop);
	}

	public interface ISLTMTitleRunTime2
	{
		double GetTaskInfoNew(string fileName, out bool loop, out uint hr, out string errorMsg);
	}

	public interface ISLTMTitleRunTime3
	{
		double GetTaskInfoEx(string fileName, out bool loop, out uint hr, out string errorMsg, out EMediaPresent mediaPresent);
	}

	public interface ISLTMTitleRunTime4
	{
		/// <summary>
		/// The example program prints these values as seconds and calls this through a cast from
		/// ISLTMTitleRunTime, so a title object implements both.
		/// </summary>
		void GetPlayInfo(out double currTime, out double restTime, out double allDuration, out bool loopped);
	}

	public interface ISLTMTitleCommonAlpha
	{
		int Alpha { get; set; }
		void Interpolate(double tStart, double tDuration, int toAlpha);
	}

	public interface ISLTMTitleObjectProperties
	{
		void ShowDialog(IntPtr hwnd);
		void Show(IntPtr hwnd);
	}

	public interface ISLTMTitleEnumElements
	{
		int NumObjects { get; }
		string GetName(int index);
		object GetElement(int index);
	}

	public interface ISLTMTitleBackGroundNotify
	{
		bool NeedNotify();
		void OnBackGroundNotify(string info);
	}

	public interface ISLTMTitleRunTimeMgr
	{
		void Init(string fileName, int boardIndex);
		void Uninit();
		int NumObjects { get; }
		string GetName(int index);
		object GetRunTimeInterface(int index);
	}

	public interface ISLTMTitleRunTimeMgr2
	{
		void Init(string fileName, int boardIndex, ref Guid targetGuid);
	}

	public interface ISLTMTitleRunTimeMgr3
	{
		/// <summary>
		/// The example passes an SLTitleServerTargetClass (a board of 720 x 576 at 25 frames per
		/// second) as titleTarget.
		/// </summary>
		void Init(string fileName, object titleTarget);
	}

	public interface ISLTMTitleRunTimeMgr4
	{
		/// <summary>
		/// zOrderBase is the z-order of the first region; LoadFromStream numbers every further
		/// region one higher, across all titles.
		/// </summary>
		void Init2(string fileName, object titleTarget, int zOrderBase);
		void Init(string fileName, int boardIndex, ref Guid targetGuid, int zOrderBase);
	}

	public interface ISLTMWarnings
	{
		void SetLogObject(object iUnknown);
		void SuppressWarningBoxes(bool suppress, bool ignoreWarning);
	}

	public interface ISLTMTitleSecurity
	{
		void SetSoftwareID(int nSoftID);
		bool CheckSoftwareID(int nSoftID);
		bool CheckSoftwareID(int nSoftID, int boardIndex, ref Guid targetGuid);
		bool CheckSoftwareID(int nSoftID, object titleTarget);
	}

	public interface ISLTMTitleScriptDebug
	{
		bool EnableScriptTrace { get; set; }
	}
}
