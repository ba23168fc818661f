/*
 * Loads a title project file and connects it to a title target. The target is found either through
 * a server-target manager created from a CLSID and a board index, or from a target object the
 * caller passes in. InternalInit sets the thread and resource culture, revives a disposed manager,
 * reads the file, and then calls CreateTitlingEngine. That method connects the target, runs the
 * base Init, and hands the engine to each TitleObject. Any failure disposes the manager and is
 * raised as a ProcessedException once it has been reported. The security methods ask either the
 * connected target or a temporary one whether a software ID is accepted.
 */
using System;
using System.Runtime.InteropServices;
using SLTitleHelperLib;
using SLTOOLKITLib;
using SLTitleServerLib;
using SLTMTitleCommon;
using SLTitleSecurityLib;
using System.ComponentModel.Design;
using System.Globalization;
using System.Threading;

namespace SLTMTitleRunTime
{
	/// <summary>
	/// TitleProjectMgr is SLTMTitle for SLX runtime
	/// </summary>
	/// <remarks>
	/// <para>Isolates the base class from the runtime specific objects and interfaces</para>
	/// </remarks>
	[Guid("9657B01D-9F5E-4018-A5F4-C8FDBD56D685")]
	public class TitleProjectMgr : TitleProjectBase
	, ISLTMTitleRunTimeMgr
	, ISLTMTitleRunTimeMgr2
	, ISLTMTitleLog
	, ISLTMTitleRunTimeMgr3
	, ISLTMTitleRunTimeMgr4
	, ISLTMWarnings
	, ISLTMTitleSecurity
	, ISLTMTitleScriptDebug
	{
		#region Constructors/Destructors

		/// <summary>
		/// Create and initialize, isolating the API RunTime behavior from the base class.
		/// </summary>
		public TitleProjectMgr()
		{
		}
		/// <summary>
		/// A non-empty CLSID overrides titleServerTarget with the target that manager gives for
		/// boardIndex. An empty CLSID means the passed object is used as it is.
		/// </summary>
		protected void CreateTitlingEngine(int boardIndex, Guid serverTargetMgrClassGuid, object titleServerTarget)
		{
			try
			{
				_iTitleTarget = new SLTitleTargetClass();
				_iResourceHolder = new SLResourceHolderClass();

				try
				{
					ISLTitleServerTargetMgr serverTargetMgr;
					if (serverTargetMgrClassGuid != Guid.Empty)
					{
						serverTargetMgr = (ISLTitleServerTargetMgr) System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(serverTargetMgrClassGuid));
						serverTargetMgr.get_TargetByIndex(boardIndex, out titleServerTarget);
					}
					if (titleServerTarget != null)
					{
						_iTitleTarget.ConnectPearTarget(titleServerTarget);
						_iTitleServerTarget = (ISLTitleServerTarget)titleServerTarget;
					}
					else
					{
						// With no target, a plain ArgumentNullException is thrown, which the outer
						// catch passes on after Dispose.
						throw new ArgumentNullException();
					}
				}
				catch (COMException ex)
				{
					// Only COM failures while connecting are wrapped with the localized
					// connect-error message; the original is kept as the inner exception.
					throw new ApplicationException(string.Format(Properties.Resources.TargetConnectError, ex.Message), ex);
				}

				// initialize the object model
				base.Init(_iTitleTarget, _iResourceHolder);

				// setup the objects
				foreach(TitleObject title in this.Items)
				{
					// Each title checks its frame size against the target here, so a mismatch
					// appears during Init.
					title.SetTitlingEngine(_iTitleServerTarget, _iTitleTarget, _iResourceHolder);
				}
			}
			catch(ProcessedException)
			{
				Dispose(); // dispose again, to release _iTitleTarget
				throw;
			}
			catch
			{
				Dispose(); // dispose again, to release _iTitleTarget
				throw;
			}
		}
		#endregion // Constructors/Destructors

		#region IDisposable members
		/// <summary>
		/// Releases the unmanaged resources used.
		/// </summary>
		/// <param name="disposing">
		/// True to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </param>
		/// <remarks>Always called by the finalizer in a COM/.Net object</remarks>
		protected override void Dispose(bool disposing)
		{
			// Each COM reference is released and set to null, so calling Dispose again, as the
			// Init failure paths do, releases nothing twice.
			if(!disposed)
			{
				try
				{
					if(_iTitleTarget != null)
					{
						Marshal.ReleaseComObject(_iTitleTarget);
						_iTitleTarget = null;
					}
					if(_iTitleServerTarget != null)
					{
						Marshal.ReleaseComObject(_iTitleServerTarget);
						_iTitleServerTarget = null;
					}
					if(_iResourceHolder != null)
					{
						Marshal.ReleaseComObject(_iResourceHolder);
						_iResourceHolder = null;
					}
				}
				catch {}
			}
			base.Dispose (disposing);
		}

		#endregion // IDisposable members

		#region ISLTMTitleRunTimeMgr
		public void Init(string fileName, int boardIndex)
		{
			// Passes the default server-target manager CLSID.
			Init(fileName, boardIndex, ref _serverTargetMgrClassGuid);
		}

		public void Init(string fileName, int boardIndex, ref Guid targetGuid)
		{
			// The board index is logged one-based.
			TitleLog.TraceState(string.Format(Properties.Resources.LogBeginLoadFile
				, fileName
				, boardIndex + 1
				, targetGuid.ToString()
				, 0));
			InternalInit(fileName, boardIndex, targetGuid, null, 0);
		}

		public override System.Globalization.CultureInfo ResourceCulture
		{
			set
			{
				Properties.Resources.Culture = value;
				base.ResourceCulture = value;
			}
		}

		protected void InternalInit(string fileName, int boardIndex, Guid targetGuid, object titleTarget, int zOrderBase)
		{
			try
			{
                // The UI culture, the WinForms culture and the resource culture all follow the
                // thread locale, so messages shown during loading are localized to match.
                CultureInfo cultureInfo = new CultureInfo(Win32.Kernel.GetThreadLocale());
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                System.Windows.Forms.Application.CurrentCulture = cultureInfo;
                this.ResourceCulture = cultureInfo;

				// A manager that was disposed, for example by Uninit, is registered for
				// finalization again and marked live, so it can load a new file.
				if(disposed)
				{
					// resurrect
					System.GC.ReRegisterForFinalize(this);
					disposed = false;
				}
				// reset the destination filename
				TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;

				// read the title file
				using(System.IO.FileStream fs = System.IO.File.OpenRead(fileName))
				{
					// The file is read and closed before any target connection is tried.
					LoadFromStream(fs, zOrderBase);
				}

				// attach the target
				CreateTitlingEngine(boardIndex, targetGuid, titleTarget);
			}
			catch(ProcessedException)
			{
				Dispose();
				TitleLog.TraceState(string.Format(Properties.Resources.LogLoadFileFailed, fileName));
				throw;
			}
			catch(Exception ex)
			{
				Dispose();
				TitleLog.TraceState(string.Format(Properties.Resources.LogLoadFileFailed, fileName));
				// Unreported errors are shown once and wrapped in ProcessedException, so callers
				// further up do not show them again.
				Error.Show(ex, "TitleProjectMgr.Init");
				throw new ProcessedException(ex);
			}
			// actually loaded
			TitleLog.TraceState(string.Format(Properties.Resources.LogEndLoadFile, fileName));

		}
		void ISLTMTitleRunTimeMgr3.Init(string fileName, object titleTarget)
		{
			TitleLog.TraceState(string.Format(Properties.Resources.LogBeginLoadFile1, fileName, 0));
			// The −1 board index and the empty CLSID make CreateTitlingEngine use titleTarget
			// directly.
			InternalInit(fileName, -1, Guid.Empty, titleTarget, 0);
		}
		void ISLTMTitleRunTimeMgr4.Init2 (string fileName, object titleTarget, int zOrderBase)
		{
			TitleLog.TraceState(string.Format(Properties.Resources.LogBeginLoadFile1, fileName, zOrderBase));
			InternalInit(fileName, -1, Guid.Empty, titleTarget, zOrderBase);
		}

		void ISLTMTitleRunTimeMgr4.Init(string fileName, int boardIndex, ref Guid targetGuid, int zOrderBase)
		{
			TitleLog.TraceState(string.Format(Properties.Resources.LogBeginLoadFile, fileName, boardIndex + 1, targetGuid.ToString(), zOrderBase));
			InternalInit(fileName, boardIndex, targetGuid, null, zOrderBase);
		}

		/// <summary>
		/// this is the runtime uninit() function when uninit title project.
		/// </summary>
		public void Uninit()
		{
            // Releases the COM targets, then forces a garbage collection so released wrappers are
            // collected right away.
            Dispose();
            System.GC.Collect();
		}

		/// <summary>this is the count(amount) of the object</summary>
		public int NumObjects
		{
			get { return Items.Count; }
		}
		/// <summary>this is the runtime get the object native name functions</summary>
		public string GetName(int index)
		{
			return Items[index].Name;
		}
		/// <summary>
		/// this is the runtime get the pointer to the object functions
		/// </summary>
		public object GetRunTimeInterface(int index)
		{
			// Returns the TitleObject itself, which offers the runtime interfaces.
			return Items[index];
		}
		#endregion // ISLTMTitleRunTimeMgr

		#region Protected overridables
		protected override TitleObjectBase DeserializeTitleObject(System.Xml.XmlTextReader reader)
		{
			TitleObjectBase itemToAdd = new TitleObject(this);
			try
			{
				// Any failure disposes the half-built object. Format and overflow errors are
				// turned into SLXmlException with the reader's line and position.
				itemToAdd.Deserialize(reader);	// elem is <PropertyOne>
			}
			catch (System.FormatException fex)
			{
				itemToAdd.Dispose();
				throw new SLXmlException(TitleLog, fex.Message, fex, reader.LineNumber, reader.LinePosition);
			}
			catch (System.OverflowException oex)
			{
				itemToAdd.Dispose();
				throw new SLXmlException(TitleLog, oex.Message, oex, reader.LineNumber, reader.LinePosition);
			}
			catch
			{
				itemToAdd.Dispose();
				throw;
			}
			return itemToAdd;
		}
		#endregion // Protected overridables

		#region ISLTMWarnings members

		public void SetLogObject(object iUnknown)
		{
			SetLogObjectInternal(iUnknown);
		}

		public void SuppressWarningBoxes(bool suppress, bool ignoreWarning)
		{
			WarningBox.Suppress = suppress;
			WarningBox.IgnoreWarning = ignoreWarning;
		}

		#endregion // ISLTMWarnings members
		#region ISLTMTitleSecurity members
		/// <summary>
		/// checks the software id against the connected target
		/// </summary>
		public override bool CheckSoftwareIDInternal(int id)
		{
			return CheckSoftwareID(id);
		}

		public void SetSoftwareID(int nSoftID)
		{
			this.SoftwareID = (uint)nSoftID;
		}

		public bool CheckSoftwareID(int nSoftID)
		{
			int res = 0;
			// Uses the connected target. With no target, or one without the security interface,
			// res stays 0 and the result is false.
			ISLTitleSecurity iRTsethandler = _iTitleTarget as ISLTitleSecurity;
			if (iRTsethandler!=null)
			{
				iRTsethandler.CheckSoftwareID((uint) nSoftID,out res);
			}
			return res!=0;
		}

		/// <summary>
		/// Builds a separate temporary target, found the same way as in CreateTitlingEngine, so the
		/// check does not need a loaded project. A missing target throws ArgumentException.
		/// </summary>
		private bool InternalCheckSoftwareID (int nSoftID, int boardIndex, Guid serverTargetMgrClassGuid, object titleServerTarget)
		{
			SLTitleHelperLib.SLTitleTargetClass target = new SLTitleHelperLib.SLTitleTargetClass();
			SLTitleHelperLib.ISLTitleServerTargetMgr titleServerTargetMgr;
			if (serverTargetMgrClassGuid != Guid.Empty)
			{
				titleServerTargetMgr = (SLTitleHelperLib.ISLTitleServerTargetMgr) System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(serverTargetMgrClassGuid));
				titleServerTargetMgr.get_TargetByIndex(boardIndex, out titleServerTarget);
			}
			if (titleServerTarget != null)
			{
				target.ConnectPearTarget(titleServerTarget);
			}
			else
			{
				throw new ArgumentException();
			}
			ISLTitleSecurity iRTsethandler = target as ISLTitleSecurity;
			int res = 0;
			if (iRTsethandler != null)
			{
				iRTsethandler.CheckSoftwareID((uint) nSoftID,out res);
			}
			return res!=0;
		}

		public bool CheckSoftwareID(int nSoftID, int boardIndex, ref Guid targetGuid)
		{
			// An empty CLSID is replaced by the default one, and the caller sees the change
			// through the ref parameter.
			if (targetGuid == Guid.Empty)
			{
				targetGuid = _serverTargetMgrClassGuid;
			}
			return this.InternalCheckSoftwareID(nSoftID, boardIndex, targetGuid, null);
		}

		public bool CheckSoftwareID(int nSoftID, object titleTarget)
		{
			return InternalCheckSoftwareID(nSoftID, -1, Guid.Empty, titleTarget);
		}

		#endregion // ISLTMTitleSecurity members
		#region ISLTMTitleScriptDebug members

		public bool EnableScriptTrace
		{
			get
			{
				return DebugScript;
			}
			set
			{
				DebugScript = value;
			}
		}

		#endregion
		#region private data
		/// <summary>
		/// In the isolated run time case, these are only used for hitting Start/Stop, so it doesn't matter if they differ from the metionshell
		/// </summary>
		private ISLTitleTarget _iTitleTarget;
		
		private ISLTitleServerTarget _iTitleServerTarget;
		private ISLResourceHolder _iResourceHolder;
		/// <summary>
		/// The default server-target manager CLSID, used when the caller gives none.
		/// </summary>
		private Guid _serverTargetMgrClassGuid = new Guid("DD02FC80-7D6E-440B-BF32-1A29774DDC1A");
		#endregion // private data
	}
}
