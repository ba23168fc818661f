/*
 * Checks that a title's properties editor opens as one modeless window per title and closes along
 * with the project.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SLTMTitleCommon.Drawing;
using SLTMTitleRunTime;
using Xunit;

namespace Tests
{
	/// <summary>Opens real windows: run under a display (xvfb-run).</summary>
	public class EditorTests
	{
		static PropertiesForm[] Open()
		{
			return Application.OpenForms.OfType<PropertiesForm>().ToArray();
		}

		[Fact]
		public void ShowOpensOneModelessEditorAtATime()
		{
			using (Project p = new Project(Project.TwoTitles).Load())
			{
				TitleObject title = p.Title(1);
				title.Show(IntPtr.Zero);
				// A second Show while the editor is open must not open another one.
				title.Show(IntPtr.Zero);
				PropertiesForm first = Assert.Single(Open());
				Assert.True(first.Visible);
				first.Close();
				Assert.Empty(Open());
				title.Show(IntPtr.Zero);
				// After closing, Show makes a new form rather than reusing the closed one.
				Assert.NotSame(first, Assert.Single(Open()));
			}
			Assert.Empty(Open());
		}
	}
}
