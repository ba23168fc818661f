using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using ExtendedInterface.Localization;
using SLTitleHelperLib;

namespace SLTMTitleCommon
{
	/// <summary>
	/// A title project: the titles of one title file, made for one board.
	/// </summary>
	public abstract class TitleProjectBase : IDisposable
	{
		~TitleProjectBase()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Disposes the titles and empties the project.</summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (TitleObjectBase title in Items)
				{
					title.Dispose();
				}
			}
			Items.Clear();
			disposed = true;
		}

		public List<TitleObjectBase> Items = new List<TitleObjectBase>();
		public int DX { get; set; }
		public int DY { get; set; }
		public double FrameRate { get; set; }
		/// <summary>When not 0, the target must license it before a project loads.</summary>
		public uint SoftwareID { get; set; }
		/// <summary>Traces each call of a title's script events.</summary>
		public bool DebugScript { get; set; }
		public TitleLog TitleLog = new TitleLog();

		/// <summary>Reads the title file; each region's z-order follows the one before.</summary>
		protected void LoadFromStream(Stream stream, int zOrderBase)
		{
			Items.Clear();
			XmlTextReader reader = new XmlTextReader(stream);
			reader.MoveToContent();
			DX = int.Parse(reader.GetAttribute("DX"), CultureInfo.InvariantCulture);
			DY = int.Parse(reader.GetAttribute("DY"), CultureInfo.InvariantCulture);
			FrameRate = double.Parse(reader.GetAttribute("FrameRate"), CultureInfo.InvariantCulture);
			int zOrder = zOrderBase;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "PropertyOne")
				{
					TitleObjectBase title = DeserializeTitleObject(reader);
					Items.Add(title);
					foreach (TitleRegionBase region in title.Items)
					{
						region.ZOrder = zOrder++;
					}
				}
			}
		}

		protected abstract TitleObjectBase DeserializeTitleObject(XmlTextReader reader);

		/// <summary>Refuses a connected target that does not license the software id.</summary>
		protected void Init(ISLTitleTarget target, ISLResourceHolder holder)
		{
			if (SoftwareID != 0 && !CheckSoftwareIDInternal((int)SoftwareID))
			{
				throw new SecurityException();
			}
		}

		public abstract bool CheckSoftwareIDInternal(int id);

		public virtual CultureInfo ResourceCulture
		{
			set { LocalizationManager.Inst.Culture = value; }
		}

		protected void SetLogObjectInternal(object logObject)
		{
			TitleLog.LogObject = logObject as ISLTMTitleLog;
		}

		public void TraceState(string state)
		{
			TitleLog.TraceState(state);
		}

		protected bool disposed;
	}
}
