using System.Windows.Forms;

namespace SLTMTitleCommon.Drawing
{
	/// <summary>The properties editor of a title: a grid on the title object.</summary>
	public class PropertiesForm : Form
	{
		public PropertiesForm(TitleObjectBase title)
		{
			Text = title.Name;
			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = title;
			Controls.Add(grid);
		}
	}
}
