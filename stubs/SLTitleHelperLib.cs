// Stand-in for the title helper type library: the title target that the runtime connects to a
// board, and the resource holder shared by the region engines. The target's licence check always
// refuses.
using System;
using SLTitleSecurityLib;
using SLTitleServerLib;

namespace SLTitleHelperLib
{
	public struct CTargetParams
	{
		public int m_DX;
		public int m_DY;
	}

	public interface ISLTitleTarget
	{
		void ConnectPearTarget(object serverTarget);
		CTargetParams GetTargetParams();
	}

	/// <summary>Made from a class id by the automation program's board driver.</summary>
	public interface ISLTitleServerTargetMgr
	{
		void get_TargetByIndex(int index, out object serverTarget);
	}

	/// <summary>Holds the fonts and pictures that the engines share; the stand-in draws nothing.</summary>
	public interface ISLResourceHolder
	{
	}

	public class SLResourceHolderClass : ISLResourceHolder
	{
	}

	public class SLTitleTargetClass : ISLTitleTarget, ISLTitleSecurity
	{
		public void ConnectPearTarget(object serverTarget)
		{
			_board = (ISLTitleServerTarget)serverTarget;
		}

		public CTargetParams GetTargetParams()
		{
			if (_board == null)
			{
				throw new InvalidOperationException("No board is connected.");
			}
			CTargetParams pars = new CTargetParams();
			pars.m_DX = _board.DX;
			pars.m_DY = _board.DY;
			return pars;
		}

		public void CheckSoftwareID(uint softwareID, out int result)
		{
			result = 0;
		}

		private ISLTitleServerTarget _board;
	}
}
