/*
 * Base of one region of a title. It reads the Region element's attributes, then Connect creates
 * the engine object that actually plays the region. A Logotype type gets LogotypeClass and any
 * other type gets SLTitleRegionClass. The engine is set up with the board, the shared resource
 * holder, the region's z-order and its loop mode. Subclasses report status and stop-time changes
 * to the owning title through the Raise helpers.
 */
using System;
using System.Globalization;
using System.Xml;
using LogotypeLib;
using SLTitleHelperLib;
using SLTitleServerLib;
using SLTOOLKITLib;

namespace SLTMTitleCommon
{
	/// <summary>
	/// One region of a title, played by its engine object on the board.
	/// </summary>
	public abstract class TitleRegionBase
	{
		/// <summary>Reads the Region element's Name, Type and Loopped.</summary>
		protected TitleRegionBase(TitleObjectBase parent, XmlTextReader reader)
		{
			_parent = parent;
			Name = reader.GetAttribute("Name");
			_type = reader.GetAttribute("Type");
			string loopped = reader.GetAttribute("Loopped");
			if (loopped != null)
			{
				// Without the attribute, _loopped stays 0, meaning no loop.
				_loopped = int.Parse(loopped, CultureInfo.InvariantCulture);
			}
		}

		public string Name { get; set; }
		/// <summary>The engine object; null while not connected.</summary>
		public object TitleComObject { get; private set; }
		public ISLTitleRegion IRunTime
		{
			get { return TitleComObject as ISLTitleRegion; }
		}
		public ISLCommonAlpha ICommonAlpha
		{
			get { return TitleComObject as ISLCommonAlpha; }
		}
		/// <summary>What a script and the automation program reach the element by.</summary>
		public object ScriptWrapper
		{
			get { return TitleComObject; }
		}

		internal int ZOrder;

		internal void Connect(ISLTitleServerTarget board, ISLResourceHolder holder)
		{
			// A new engine is made on every Connect, so a reload starts from a fresh play state.
			TitleComObject = _type == "Logotype" ? new LogotypeClass() : new SLTitleRegionClass();
			// ZOrder must already be set; LoadFromStream numbers the regions while reading, before
			// any Connect.
			IRunTime.Init(board, holder, ZOrder);
			IRunTime.Loopped = _loopped;
		}

		internal void Disconnect()
		{
			// After this, IRunTime, ICommonAlpha and ScriptWrapper all return null.
			TitleComObject = null;
		}

		protected void RaiseStatusChanged(SLTMRunTimeStatus oldStatus, SLTMRunTimeStatus newStatus)
		{
			StatusChangedEventArgs e = new StatusChangedEventArgs();
			e.region = this;
			e.OldStatus = oldStatus;
			e.NewStatus = newStatus;
			// The owning title dispatches this to its overridable RegionStatusChangedEvent.
			_parent.Raise(e);
		}

		protected void RaiseStopTimeChanged(int newStopTime)
		{
			StopTimeChangedEventArgs e = new StopTimeChangedEventArgs();
			e.region = this;
			e.NewStopTime = newStopTime;
			_parent.Raise(e);
		}

		public class StatusChangedEventArgs : EventArgs
		{
			public TitleRegionBase region;
			public SLTMRunTimeStatus OldStatus;
			public SLTMRunTimeStatus NewStatus;
		}

		public class StopTimeChangedEventArgs : EventArgs
		{
			public TitleRegionBase region;
			public int NewStopTime;
		}

		private readonly TitleObjectBase _parent;
		private readonly string _type;
		private readonly int _loopped;
	}
}
