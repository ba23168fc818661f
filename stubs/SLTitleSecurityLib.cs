// Stand-in for the title security type library. It is a licence check and this machine holds no
// licence, so it always refuses.
namespace SLTitleSecurityLib
{
	public interface ISLTitleSecurity
	{
		/// <summary>Sets result to non-zero when the software id is licensed.</summary>
		void CheckSoftwareID(uint softwareID, out int result);
	}
}
