// Stand-in for the logotype type library: the engine of a logotype region (Type="Logotype"). It
// plays like the region engine and also reports the media of its task: none when the task has no
// item.
using SLTOOLKITLib;

namespace LogotypeLib
{
	public enum EMediaPresent
	{
		VIDEO_NO_MEDIA,
		VIDEO_BOTH_MEDIA
	}

	public interface ISLTMTitleRunTime6
	{
		void GetTaskInfoEx2(string fileName, ETaskType type, out int rest, out int total, out int all, out EMediaPresent mediaPresent);
	}

	public class LogotypeClass : SLTitleRegionClass, ISLTMTitleRunTime6
	{
		public void GetTaskInfoEx2(string fileName, ETaskType type, out int rest, out int total, out int all, out EMediaPresent mediaPresent)
		{
			GetTaskInfoEx(fileName, type, out rest, out total, out all);
			mediaPresent = total == 0 ? EMediaPresent.VIDEO_NO_MEDIA : EMediaPresent.VIDEO_BOTH_MEDIA;
		}
	}
}
