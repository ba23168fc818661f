using System;
using SLTitleServerLib;
using SLTMTitleCommon;
using SLTMTitleRunTime;

namespace Example
{
	/// <summary>
	/// The automation program's part: loads the title file named on the command line on a
	/// stand-in board and plays each title once.
	/// </summary>
	class Program : ISLTMTitleLog
	{
		public void TraceState(string state)
		{
			Console.WriteLine("log: " + state);
		}

		static int Main(string[] args)
		{
			TitleProjectMgr mgr = new TitleProjectMgr();
			mgr.SetLogObject(new Program());
			mgr.SuppressWarningBoxes(true, false);
			try
			{
				((ISLTMTitleRunTimeMgr3)mgr).Init(args[0], new SLTitleServerTargetClass(720, 576, 25));
			}
			catch (ProcessedException ex)
			{
				Console.WriteLine("not loaded: " + ex.Message);
				return 1;
			}
			for (int i = 0; i < mgr.NumObjects; i++)
			{
				ISLTMTitleRunTime title = (ISLTMTitleRunTime)mgr.GetRunTimeInterface(i);
				Console.WriteLine("title " + mgr.GetName(i));
				title.Start(0, 0);
				double current, rest, all;
				bool loop;
				((ISLTMTitleRunTime4)title).GetPlayInfo(out current, out rest, out all, out loop);
				Console.WriteLine("  {0}: {1} s played, {2} s left of {3} s, loop {4}", title.Status, current, rest, all, loop);
				title.Stop(0, 0);
				Console.WriteLine("  " + title.Status);
			}
			mgr.Uninit();
			return 0;
		}
	}
}
