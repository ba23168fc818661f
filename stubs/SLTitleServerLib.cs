// Stand-in for the title server type library: the video board. No device is driven; the board
// only has its size, its frame rate and a frame clock that follows the time since it was made.
using System.Diagnostics;

namespace SLTitleServerLib
{
	public interface ISLTitleServerTarget
	{
		int DX { get; }
		int DY { get; }
		double FrameRate { get; }
		/// <summary>Frames shown since the board was made.</summary>
		int CurrentFrame { get; }
	}

	public class SLTitleServerTargetClass : ISLTitleServerTarget
	{
		public SLTitleServerTargetClass(int dx, int dy, double frameRate)
		{
			DX = dx;
			DY = dy;
			FrameRate = frameRate;
		}

		public int DX { get; private set; }
		public int DY { get; private set; }
		public double FrameRate { get; private set; }
		public int CurrentFrame
		{
			get { return (int)(_clock.Elapsed.TotalSeconds * FrameRate); }
		}

		private readonly Stopwatch _clock = Stopwatch.StartNew();
	}
}
