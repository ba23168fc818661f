/*
 * Checks how task files reach a title's regions and how titles report task length, loop, media and
 * errors. Each test gets a project already loaded at construction, plus a four-item file and a
 * path that is never written. Total reads an engine's total from GetPlayInfo: at 25 fps that is 25
 * per one-second item, so the two-item news.txt gives 50 and four.txt gives 100.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using LogotypeLib;
using SLTMTitleCommon;
using SLTMTitleRunTime;
using Xunit;
using static Tests.Project;

namespace Tests
{
	/// <summary>Lead: chief A and B, task news.txt (2 s); Logo: a logotype chief; Pair: no chief.</summary>
	public class TaskTests : IDisposable
	{
		/// <summary>
		/// Load returns the project itself, so the field holds a loaded project, and news.txt
		/// already exists from the Project constructor.
		/// </summary>
		readonly Project p = new Project("<TitleProject DX='720' DY='576' FrameRate='25'>"
			+ "<PropertyOne Name='Lead' ChiefElementIndex='1' TaskFile='news.txt'><Region Name='A'/><Region Name='B'/></PropertyOne>"
			+ "<PropertyOne Name='Logo' ChiefElementIndex='1'><Region Name='L' Type='Logotype'/></PropertyOne>"
			+ "<PropertyOne Name='Pair'><Region Name='C' Loopped='1'/><Region Name='D'/></PropertyOne></TitleProject>").Load();
		readonly string four, missing;

		public TaskTests()
		{
			four = p.Write("four.txt", 4);
			// This path is never created, so it drives the error cases.
			missing = Path.Combine(p.Folder, "missing.txt");
		}

		public void Dispose()
		{
			p.Dispose();
		}

		static int Total(TitleObject title, int index)
		{
			int current, rest, total, loop;
			Engine(title, index).GetPlayInfo(out current, out rest, out total, out loop);
			return total;
		}

		[Fact]
		public void LoadTaskHandsTheFileToTheRegionInCharge()
		{
			TitleObject lead = p.Title(0), pair = p.Title(2);
			Assert.Equal(Path.Combine(p.Folder, "news.txt"), lead.TaskFileName);
			// Lead's task goes only to its chief, A, giving 50 for two items, while B stays at 0.
			Assert.Equal(new[] { 50, 0 }, new[] { Total(lead, 0), Total(lead, 1) });
			lead.LoadTask(four);
			Assert.Equal(four, lead.TaskFileName);
			Assert.Equal(100, Total(lead, 0));
			// A null file clears the name to an empty string and the chief's total to 0.
			lead.LoadTask(null);
			Assert.Equal("", lead.TaskFileName);
			Assert.Equal(0, Total(lead, 0));
			pair.LoadTask(four);
			// Pair has no chief, so the file goes to both of its regions.
			Assert.Equal(new[] { 100, 100 }, new[] { Total(pair, 0), Total(pair, 1) });
			Assert.Contains("*.txt", lead.TaskFileMask);
		}

		[Fact]
		public void TaskInfoOfTheChiefOrOfTheLongestRegion()
		{
			bool loop;
			uint hr;
			string error;
			EMediaPresent media;
			// The result is the item count of four.txt, with media on both streams, no loop and a
			// zero hr.
			Assert.Equal(4, p.Title(0).GetTaskInfoEx(four, out loop, out hr, out error, out media));
			Assert.Equal(EMediaPresent.VIDEO_BOTH_MEDIA, media);
			Assert.False(loop);
			Assert.Equal(0u, hr);
			// The logotype title reports no media for an empty task.
			p.Title(1).GetTaskInfoEx(p.Write("empty.txt", 0), out loop, out hr, out error, out media);
			Assert.Equal(EMediaPresent.VIDEO_NO_MEDIA, media);
			// Pair reports a loop because region C is declared with Loopped set to 1.
			Assert.Equal(4, p.Title(2).GetTaskInfoNew(four, out loop, out hr, out error));
			Assert.True(loop);
			Assert.Equal(4, p.Title(0).GetTaskInfo(four, out loop));
		}

		[Fact]
		public void TaskInfoErrors()
		{
			bool loop;
			uint hr;
			string error;
			p.Title(0).GetTaskInfoNew(missing, out loop, out hr, out error);
			// For Lead, a missing file gives hr 1 and an error that names the file, and
			// GetTaskInfo throws with that same code.
			Assert.Equal(1u, hr);
			Assert.Contains("missing.txt", error);
			Assert.Equal(1, Assert.Throws<COMException>(() => p.Title(0).GetTaskInfo(missing, out loop)).ErrorCode);
			p.Title(2).GetTaskInfoNew(missing, out loop, out hr, out error);
			// Pair reports 0x80004005 instead, and GetTaskInfo throws with the same value read as
			// a signed int.
			Assert.Equal(0x80004005, hr);
			Assert.Contains("missing.txt", error);
			Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => p.Title(2).GetTaskInfo(missing, out loop)).ErrorCode);
			Assert.Throws<COMException>(() => p.Title(0).LoadTask(missing));
		}
	}
}
