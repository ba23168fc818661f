/*
 * Drives the start, stop, abort, status, loop, play-info, alpha and element calls of three loaded
 * titles and checks both directions: how a title's call reaches its region engines, and how the
 * engines' states combine back into the title. Each test gets a fresh Project in its own folder,
 * built and loaded in the constructor and deleted in Dispose, so nothing carries over between
 * tests. Engine reaches a region's engine through the element enumeration, so a test can change
 * one region behind the title's back and then read the title's combined view.
 */
using System;
using System.Runtime.InteropServices;
using SLTMTitleCommon;
using SLTMTitleRunTime;
using Xunit;
using static Tests.Project;

namespace Tests
{
	/// <summary>
	/// Lead: chief A and B; Pair: C and D, no chief; One: E. long.txt lasts an hour, so what
	/// runs in a test is still running at its end.
	/// </summary>
	public class PlayTests : IDisposable
	{
		/// <summary>
		/// Lead and Pair share the hour-long task file, and One names none.
		/// </summary>
		readonly Project p = new Project("<TitleProject DX='720' DY='576' FrameRate='25'>"
			+ "<PropertyOne Name='Lead' ChiefElementIndex='1' TaskFile='long.txt'><Region Name='A'/><Region Name='B'/></PropertyOne>"
			+ "<PropertyOne Name='Pair' TaskFile='long.txt'><Region Name='C'/><Region Name='D'/></PropertyOne>"
			+ "<PropertyOne Name='One'><Region Name='E'/></PropertyOne></TitleProject>");
		/// <summary>
		/// The titles are in XML order: index 0 is Lead, 1 is Pair and 2 is One.
		/// </summary>
		readonly TitleObject lead, pair, one;

		public PlayTests()
		{
			// Writes 3600 one-second items before Load, since Lead and Pair name this file as
			// their TaskFile.
			p.Write("long.txt", 3600);
			p.Load();
			lead = p.Title(0);
			pair = p.Title(1);
			one = p.Title(2);
		}

		public void Dispose()
		{
			p.Dispose();
		}

		[Fact]
		public void StartStartsEveryRegionOnlyFromStopped()
		{
			pair.Start(100, 0);
			Assert.Equal(2, Engine(pair, 0).Status);
			Assert.Equal(2, Engine(pair, 1).Status);
			// A second Start on a running title must throw a COMException whose message mentions
			// stopped.
			Assert.Contains("stopped", Assert.Throws<COMException>(() => pair.Start(0, 0)).Message);
			// A negative first argument starts the region already under way, so its current
			// position is at least one.
			one.Start(-0.01, 0);
			int current, rest, total, loop;
			Engine(one, 0).GetPlayInfo(out current, out rest, out total, out loop);
			Assert.True(current >= 1);
		}

		[Fact]
		public void StopStopsTheRunningRegionsOnlyWhileRunning()
		{
			// Stop before any Start must throw, with a message that mentions running.
			Assert.Contains("running", Assert.Throws<COMException>(() => one.Stop(0, 0)).Message);
			one.Start(0, 0);
			one.Stop(0, 0);
			Assert.Equal(SLTMRunTimeStatus.SLTMStopped, one.Status);
			pair.Start(0, 0);
			pair.Stop(0, 0);
			Assert.Equal(1, Engine(pair, 0).Status);
			Assert.Equal(1, Engine(pair, 1).Status);
		}

		[Fact]
		public void StopWithAChiefStopsTheOthersWhereTheChiefEnds()
		{
			// With looping on and a start one back, Stop leaves the chief to run to its end, so
			// the second engine gets status 3 while the title still reports running.
			lead.Loopped = true;
			lead.Start(-1, 0);
			lead.Stop(0, 0);
			Assert.Equal(3, Engine(lead, 1).Status);
			Assert.Equal(SLTMRunTimeStatus.SLTMRunning, lead.Status);
		}

		[Fact]
		public void TheChiefsEventsLeadTheOthers()
		{
			lead.Start(0, 0);
			Assert.Equal(SLTMRunTimeStatus.SLTMRunning, lead.Status);
			int current, rest, total, loop;
			Engine(lead, 1).GetPlayInfo(out current, out rest, out total, out loop);
			// An hour of items at 25 frames a second is 90000 frames, and the range allows for the
			// time already played.
			Assert.InRange(rest, 80000, 90001);
			((TitleRegionRunTime)lead.Items[0]).Stop(0, 0);
			// Stopping the chief region on its own also brings the second engine to status 1.
			Assert.Equal(1, Engine(lead, 1).Status);

			lead.Start(0, 0);
			Assert.Equal(SLTMRunTimeStatus.SLTMRunning, lead.Status);
			// Aborting only the chief engine leaves the whole title stopped.
			Engine(lead, 0).Abort(0);
			Assert.Equal(SLTMRunTimeStatus.SLTMStopped, lead.Status);
			Assert.Equal(1, Engine(lead, 1).Status);
		}

		[Fact]
		public void AbortGoesOnPastAFailingRegion()
		{
			pair.Start(0, 0);
			// Init with null arguments makes the first region fail, yet Abort must still reach the
			// second, and afterwards the title status reads -1.
			Engine(pair, 0).Init(null, null, 0);
			pair.Abort(0);
			Assert.Equal(1, Engine(pair, 1).Status);
			Assert.Equal((SLTMRunTimeStatus)(-1), pair.Status);
		}

		[Fact]
		public void StatusRules()
		{
			// Starting 4000 seconds back is past the end of the 3600-second task, so the title
			// reports Finished, and aborting one engine does not change that.
			pair.Start(-4000, 0);
			Assert.Equal(SLTMRunTimeStatus.SLTMFinished, pair.Status);
			Engine(pair, 1).Abort(0);
			Assert.Equal(SLTMRunTimeStatus.SLTMFinished, pair.Status);
			// Once one engine runs again the title reads Running, even with the other aborted, and
			// starting that engine far enough back turns the title to Stopped.
			Engine(pair, 1).Start(0, 0);
			Engine(pair, 0).Abort(0);
			Assert.Equal(SLTMRunTimeStatus.SLTMRunning, pair.Status);
			Engine(pair, 1).Start(-100000, 0);
			Assert.Equal(SLTMRunTimeStatus.SLTMStopped, pair.Status);

			// With one engine starting later and one starting now, the title reports Starting.
			Engine(lead, 0).Start(2500, 0);
			Engine(lead, 1).Start(0, 0);
			Assert.Equal(SLTMRunTimeStatus.SLTMStarting, lead.Status);
		}

		[Fact]
		public void LoopRules()
		{
			// The cases show that a 1 on either engine, or 2 on both, reads as looped, while 2
			// with 0, or 0 with 0, does not.
			int[][] modes = { new[] { 1, 0 }, new[] { 2, 2 }, new[] { 2, 0 }, new[] { 0, 0 } };
			bool[] looped = { true, true, false, false };
			for (int i = 0; i < modes.Length; i++)
			{
				Engine(pair, 0).Loopped = modes[i][0];
				Engine(pair, 1).Loopped = modes[i][1];
				Assert.Equal(looped[i], pair.Loopped);
			}
			// In Lead only the chief's mode counts: a 1 on the second engine leaves the title
			// unlooped, and a 2 on the chief loops it.
			Engine(lead, 1).Loopped = 1;
			Assert.False(lead.Loopped);
			Engine(lead, 0).Loopped = 2;
			Assert.True(lead.Loopped);
			// Setting the title flag writes 1 or 0 to the engines.
			pair.Loopped = true;
			Assert.Equal(1, Engine(pair, 1).Loopped);
			pair.Loopped = false;
			Assert.Equal(0, Engine(pair, 0).Loopped);
		}

		[Fact]
		public void PlayInfoRules()
		{
			double current, rest, all;
			bool loop;
			// D gets a four-second task while C keeps the hour.
			Engine(pair, 1).LoadTask(p.Write("short.txt", 4));
			Engine(pair, 0).Loopped = 2;
			Engine(pair, 1).Loopped = 2;
			// With both engines in mode 2 the title reports the hour and looping, and once D stops
			// looping the length drops to D's 4 seconds and loop goes false.
			pair.GetPlayInfo(out current, out rest, out all, out loop);
			Assert.Equal(3600, all);
			Assert.True(loop);
			Engine(pair, 1).Loopped = 0;
			pair.GetPlayInfo(out current, out rest, out all, out loop);
			Assert.Equal(4, all);
			Assert.False(loop);
			lead.GetPlayInfo(out current, out rest, out all, out loop);
			Assert.Equal(3600, all);
			Assert.False(loop);
		}

		[Fact]
		public void AlphaAndInterpolate()
		{
			pair.Alpha = 100;
			Assert.Equal(100, Engine(pair, 1).Alpha);
			Assert.Equal(100, pair.Alpha);
			pair.Interpolate(0, 0, 30);
			Assert.Equal(30, Engine(pair, 0).Alpha);
			Assert.Equal(30, Engine(pair, 1).Alpha);
			// Alpha rejects 256, and Interpolate rejects a target of -1.
			Assert.Contains("256", Assert.Throws<ArgumentOutOfRangeException>(() => pair.Alpha = 256).Message);
			Assert.Throws<ArgumentOutOfRangeException>(() => pair.Interpolate(0, 0, -1));
		}

		[Fact]
		public void ElementsAndBackGroundNotify()
		{
			ISLTMTitleEnumElements elements = pair;
			Assert.Equal(2, elements.NumObjects);
			Assert.Equal("D", elements.GetName(1));
			Assert.Same(pair.Items[1].TitleComObject, ((SLTMTitleElement)elements.GetElement(1)).ScriptWrapper);
			ISLTMTitleBackGroundNotify notify = pair;
			// Trace is switched on only here, so the lines checked below come from the two notify
			// calls passing through TraceState.
			p.Mgr.EnableScriptTrace = true;
			Assert.False(notify.NeedNotify());
			notify.OnBackGroundNotify("news");
			Assert.Contains("Pair: OnNeedBackGroundNotify", p.Lines);
			Assert.Contains("Pair: OnBackGroundNotify", p.Lines);
		}
	}
}
