/*
 * Loads the two-title project in each way the manager offers and checks the results. These cover
 * title names and statuses, engine types, z-orders, log lines, error wrapping in
 * ProcessedException, script tracing and the licence check. Each test disposes its Project, which
 * leaves nothing loaded between tests.
 */
using System;
using System.Reflection;
using SLTMTitleCommon;
using SLTMTitleRunTime;
using Xunit;
using static Tests.Project;

namespace Tests
{
	public class LoadTests
	{
		[Fact]
		public void InitOnATargetLoadsEveryTitle()
		{
			using (Project p = new Project(Project.TwoTitles).Load())
			{
				ISLTMTitleRunTimeMgr mgr = p.Mgr;
				Assert.Equal(2, mgr.NumObjects);
				Assert.Equal("News", mgr.GetName(0));
				Assert.Equal("Clock", mgr.GetName(1));
				// A loaded title that has not been started reports stopped.
				Assert.Equal(SLTMRunTimeStatus.SLTMStopped, ((ISLTMTitleRunTime)mgr.GetRunTimeInterface(1)).Status);
			}
		}

		[Fact]
		public void Init2GivesEachRegionItsEngineAndZOrderAndLogsTheLoad()
		{
			using (Project p = new Project(Project.TwoTitles))
			{
				((ISLTMTitleRunTimeMgr4)p.Mgr).Init2(p.FileName, p.Board, 10);
				Assert.IsType<LogotypeLib.LogotypeClass>(Engine(p.Title(0), 1));
				// Z-orders run on from base 10 across titles: News's two regions get 10 and 11,
				// and Clock's region gets 12.
				Assert.Equal(new[] { 10, 11, 12 }, new[] { Engine(p.Title(0), 0).ZOrder, Engine(p.Title(0), 1).ZOrder, Engine(p.Title(1), 0).ZOrder });
				// A load writes two log lines that both name the file; the first also shows the
				// z-order base.
				Assert.Equal(2, p.Lines.Count);
				Assert.Contains(p.FileName, p.Lines[0]);
				Assert.Contains("10", p.Lines[0]);
				Assert.Contains(p.FileName, p.Lines[1]);
				p.Mgr.TraceState("by the manager");
				Assert.Equal("by the manager", p.Lines[2]);
			}
		}

		[ComActivationFact]
		public void LoadsByBoardIndexEndInTheirErrorPath()
		{
			using (Project p = new Project(Project.TwoTitles))
			{
				Guid guid = Guid.Empty;
				// All three board-index overloads must fail the same way: a ProcessedException, no
				// titles left, and two log lines, the second containing "failed".
				Action[] loads = {
					() => p.Mgr.Init(p.FileName, 0),
					() => p.Mgr.Init(p.FileName, 0, ref guid),
					() => ((ISLTMTitleRunTimeMgr4)p.Mgr).Init(p.FileName, 0, ref guid, 5) };
				foreach (Action load in loads)
				{
					p.Lines.Clear();
					Assert.Throws<ProcessedException>(load);
					Assert.Equal(0, p.Mgr.NumObjects);
					Assert.Equal(2, p.Lines.Count);
					Assert.Contains("failed", p.Lines[1]);
				}
				guid = Guid.Empty;
				Assert.ThrowsAny<Exception>(() => p.Mgr.CheckSoftwareID(7, 0, ref guid));
				// The check by board index fills in the target GUID even though it throws.
				Assert.NotEqual(Guid.Empty, guid);
			}
		}

		[Fact]
		public void UninitThenInitLoadsAgain()
		{
			using (Project p = new Project(Project.TwoTitles).Load())
			{
				p.Mgr.Uninit();
				Assert.Equal(0, p.Mgr.NumObjects);
				p.Load();
				Assert.Equal(2, p.Mgr.NumObjects);
				p.Title(1).Start(0, 0);
				Assert.Equal(SLTMRunTimeStatus.SLTMRunning, p.Title(1).Status);
			}
		}

		[Fact]
		public void LoadErrors()
		{
			using (Project p = new Project("<TitleProject DX='720' DY='576' FrameRate='25'>\n<PropertyOne Name='A' ChiefElementIndex='x'/></TitleProject>"))
			{
				ProcessedException ex = Assert.Throws<ProcessedException>(() => p.Load());
				Assert.IsType<SLXmlException>(ex.InnerException);
				// The error points to PropertyOne on the second line; XmlTextReader gives the
				// column of the name, just after '<'.
				Assert.Contains("line 2, column 2", ex.Message);
				Assert.Contains(ex.Message, p.Lines);
				System.IO.File.Delete(p.FileName);
				// Once the file is gone, the next load fails with the FileNotFoundException
				// wrapped inside.
				Assert.IsType<System.IO.FileNotFoundException>(Assert.Throws<ProcessedException>(() => p.Load()).InnerException);
			}
			string small = Project.TwoTitles.Replace("DX='720'", "DX='360'");
			// With the second argument true, the 360-wide file still loads both titles, but the
			// first has no regions. Without it, the size mismatch fails the whole load.
			using (Project p = new Project(small, true).Load())
			{
				Assert.Equal(2, p.Mgr.NumObjects);
				Assert.Empty(p.Title(0).Items);
			}
			using (Project p = new Project(small))
			{
				ProcessedException ex = Assert.Throws<ProcessedException>(() => p.Load());
				Assert.Contains("360 x 576", ex.Message);
				Assert.Contains("720 x 576", ex.Message);
				Assert.Equal(0, p.Mgr.NumObjects);
			}
		}

		[Fact]
		public void ScriptTraceLogsEachScriptEventOnlyWhenOn()
		{
			using (Project p = new Project(Project.TwoTitles).Load())
			{
				p.Title(1).Start(0, 0);
				// Script tracing is off by default, so Start logs no OnStart.
				Assert.DoesNotContain(p.Lines, l => l.Contains("OnStart"));
				p.Mgr.EnableScriptTrace = true;
				p.Title(1).Abort(0);
				Assert.Contains("Clock: OnAbort", p.Lines);
			}
		}

		[Fact]
		public void TheLicenceCheckAlwaysRefuses()
		{
			using (Project p = new Project(Project.TwoTitles))
			{
				Assert.False(p.Mgr.CheckSoftwareID(7, p.Board));
				p.Mgr.SetSoftwareID(7);
				// Once a software id is set, the load asks for the licence, is refused, and fails
				// with a wrapped SecurityException.
				Assert.IsType<System.Security.SecurityException>(Assert.Throws<ProcessedException>(() => p.Load()).InnerException);
				Assert.Equal(0, p.Mgr.NumObjects);
				Assert.False(p.Mgr.CheckSoftwareID(7));
			}
		}
	}

	/// <summary>
	/// A test that goes through COM activation by class id. Mono 6.8 and older (Debian's mono-devel
	/// among them) abort the whole process when that activation fails instead of throwing, so
	/// there the test is skipped.
	/// </summary>
	public class ComActivationFactAttribute : FactAttribute
	{
		public ComActivationFactAttribute()
		{
			// Mono.Runtime exists only under Mono. Elsewhere mono is null and the test runs.
			string mono = (string)Type.GetType("Mono.Runtime")?.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			// The first space-separated word of the display name is parsed as a version, so any
			// Mono below 6.9 skips the test.
			if (mono != null && new Version(mono.Split(' ')[0]) < new Version(6, 9))
			{
				Skip = "Mono " + mono + " aborts on a failed COM activation";
			}
		}
	}
}
