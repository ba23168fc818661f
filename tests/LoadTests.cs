using SLTMTitleCommon;
using Xunit;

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
			}
		}
	}
}
