using System;
using System.Globalization;
using System.Resources;

namespace ExtendedInterface.Localization
{
	/// <summary>
	/// Reads the strings of a type from the resources embedded beside it
	/// (Namespace.Class.resources), in the culture of the loaded title project.
	/// </summary>
	public class LocalizationManager
	{
		public static readonly LocalizationManager Inst = new LocalizationManager();

		/// <summary>Set by TitleProjectBase.ResourceCulture; null is the thread's UI culture.</summary>
		public CultureInfo Culture;

		public string GetString(Type owner, string name)
		{
			return new ResourceManager(owner).GetString(name, Culture);
		}

		public string Format(Type owner, string name, params object[] args)
		{
			return string.Format(GetString(owner, name), args);
		}
	}
}
