/*
 * Builds a throwaway title project for the tests. The constructor writes the given XML and a
 * two-item news.txt into a fresh temp folder, then sets the manager's log and warning options.
 * Load initialises the manager against a 720 by 576, 25 fps board, after which Title and Engine
 * hand out the runtime objects. Log lines reach Lines through TraceState, and Dispose releases the
 * manager and deletes the folder along with everything written into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SLTitleServerLib;
using SLTOOLKITLib;
using SLTMTitleCommon;
using SLTMTitleRunTime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>A title file in a folder of its own, loaded as the automation program does.</summary>
	public class Project : ISLTMTitleLog, IDisposable
	{
		/// <summary>
		/// News has a chief, the news.txt task and a looping crawl beside a logotype, and Clock has
		/// a single region.
		/// </summary>
		public const string TwoTitles = "<TitleProject DX='720' DY='576' FrameRate='25'>"
			+ "<PropertyOne Name='News' ChiefElementIndex='1' TaskFile='news.txt'><Region Name='Crawl' Loopped='1'/><Region Name='Logo' Type='Logotype'/></PropertyOne>"
			+ "<PropertyOne Name='Clock'><Region Name='Time'/></PropertyOne></TitleProject>";

		/// <summary>
		/// A new GUID for each instance keeps the folders of different tests apart.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		public readonly TitleProjectMgr Mgr = new TitleProjectMgr();
		/// <summary>
		/// Size and frame rate match the DX, DY and FrameRate given in the XML.
		/// </summary>
		public readonly SLTitleServerTargetClass Board = new SLTitleServerTargetClass(720, 576, 25);
		public readonly List<string> Lines = new List<string>();

		public Project(string xml, bool ignoreWarning = false)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(FileName, xml);
			// Every project gets news.txt with two one-second items.
			Write("news.txt", 2);
			Mgr.SetLogObject(this);
			Mgr.SuppressWarningBoxes(true, ignoreWarning);
		}

		public string FileName
		{
			get { return Path.Combine(Folder, "title.xml"); }
		}

		/// <summary>A task file of so many items, each a second long.</summary>
		public string Write(string name, int items)
		{
			string path = Path.Combine(Folder, name);
			// Insert with a count repeats the text that many times, so 4 gives four lines and 0
			// gives an empty file.
			File.WriteAllText(path, new StringBuilder().Insert(0, "item\n", items).ToString());
			return path;
		}

		public Project Load()
		{
			((ISLTMTitleRunTimeMgr3)Mgr).Init(FileName, Board);
			return this;
		}

		/// <summary>The engine of a region, reached as the automation program does.</summary>
		public static SLTitleRegionClass Engine(TitleObject title, int index)
		{
			// Goes through the element enumeration and its ScriptWrapper, the same way the
			// automation program does.
			return (SLTitleRegionClass)((SLTMTitleElement)((ISLTMTitleEnumElements)title).GetElement(index)).ScriptWrapper;
		}

		public TitleObject Title(int index)
		{
			return (TitleObject)Mgr.GetRunTimeInterface(index);
		}

		public void TraceState(string state)
		{
			// The manager calls this through SetLogObject, so the tests can assert on trace
			// output.
			Lines.Add(state);
		}

		public void Dispose()
		{
			Mgr.Dispose();
			// The recursive delete also removes the task files the tests wrote.
			Directory.Delete(Folder, true);
		}
	}
}
