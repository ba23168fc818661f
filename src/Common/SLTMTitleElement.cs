namespace SLTMTitleCommon
{
	/// <summary>
	/// One element of a title as the automation program gets it; it reaches the element through
	/// its script wrapper.
	/// </summary>
	public class SLTMTitleElement
	{
		public SLTMTitleElement(object scriptWrapper)
		{
			ScriptWrapper = scriptWrapper;
		}

		public object ScriptWrapper { get; private set; }
	}

	public static class TitleProperties
	{
		public static class TitlePropertySpecFileName
		{
			/// <summary>The title file being loaded; its folder is where relative names point.</summary>
			public static string DestinationFileName;
		}
	}
}
