using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace SLTMTitleCommon
{
	/// <summary>
	/// Asks the user whether to go on after a warning. An automation program that runs unattended
	/// suppresses the box and gives the answer beforehand.
	/// </summary>
	public static class WarningBox
	{
		public static bool Suppress;
		public static bool IgnoreWarning;

		public enum MessageType
		{
			/// <summary>Yes continues, No stops.</summary>
			ContinueStop
		}

		public static DialogResult Show(Exception ex, string caption, MessageType type)
		{
			if (Suppress)
			{
				Trace.WriteLine(caption + ": " + ex.Message);
				return IgnoreWarning ? DialogResult.Yes : DialogResult.No;
			}
			return MessageBox.Show(ex.Message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
		}
	}

	/// <summary>Shows an error, or only traces it while warning boxes are suppressed.</summary>
	public static class Error
	{
		public static void Show(Exception ex, string source)
		{
			if (WarningBox.Suppress)
			{
				Trace.WriteLine(source + ": " + ex.Message);
				return;
			}
			MessageBox.Show(ex.Message, source, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
