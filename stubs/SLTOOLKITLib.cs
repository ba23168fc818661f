// Stand-in for the title toolkit type library: the region engine, a renderer that draws a region
// on the video board. Nothing is drawn; the engine keeps the play state of its region against the
// board clock. Frames are counted from the call (0 = now).
// A task file is a text file; each line that is not empty is one item shown for one second, so a
// task lasts (items x frame rate) frames. Without a task the region runs until it is stopped.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SLTitleHelperLib;
using SLTitleServerLib;

namespace SLTOOLKITLib
{
	/// <summary>The kind of a task file; -1 lets the engine tell it from the file.</summary>
	public enum ETaskType
	{
	}

	public interface ISLTitleRegion
	{
		void Init(ISLTitleServerTarget board, ISLResourceHolder holder, int zOrder);
		void Start(int frame, int duration);
		/// <summary>Returns the frame at which the region really stops.</summary>
		int Stop(int frame, int duration);
		void Abort(int duration);
		/// <summary>0 finished, 1 stopped, 2 starting, 3 running.</summary>
		int Status { get; }
		/// <summary>0 none, 1 loop, 2 loop at frame.</summary>
		int Loopped { get; set; }
		void GetPlayInfo(out int current, out int rest, out int total, out int loop);
		void GetTaskInfoEx(string fileName, ETaskType type, out int rest, out int total, out int all);
		void LoadTask(string fileName);
	}

	public interface ISLCommonAlpha
	{
		int Alpha { get; set; }
		void Interpolate(int start, int duration, int toAlpha);
	}

	public class SLTitleRegionClass : ISLTitleRegion, ISLCommonAlpha
	{
		public void Init(ISLTitleServerTarget board, ISLResourceHolder holder, int zOrder)
		{
			_board = board;
			ZOrder = zOrder;
		}

		/// <summary>The layer of the region on the board.</summary>
		public int ZOrder;

		public int Loopped { get; set; }

		public void Start(int frame, int duration)
		{
			_startAt = Now + frame;
			_stopAt = int.MaxValue;
		}

		/// <summary>
		/// A looping task ends its pass, a task that does not loop stops at its end if that comes
		/// first; the region is stopped once its out-transition of duration frames is over.
		/// </summary>
		public int Stop(int frame, int duration)
		{
			int now = Now;
			if (_stopAt <= now)
			{
				return frame;
			}
			if (_length > 0)
			{
				if (Loopped != 0)
				{
					int played = now + frame - _startAt;
					frame += (_length - played % _length) % _length;
				}
				else
				{
					frame = Math.Min(frame, _startAt + _length - now);
				}
			}
			_stopAt = now + frame + duration;
			return frame;
		}

		public void Abort(int duration)
		{
			_stopAt = Math.Min(_stopAt, Now + duration);
		}

		public int Status
		{
			get
			{
				int now = Now;
				if (now >= _stopAt)
				{
					return 1;
				}
				if (now < _startAt)
				{
					return 2;
				}
				return _length > 0 && Loopped == 0 && now >= _startAt + _length ? 0 : 3;
			}
		}

		public void GetPlayInfo(out int current, out int rest, out int total, out int loop)
		{
			int now = Now;
			int end = _stopAt;
			if (_length > 0 && Loopped == 0)
			{
				end = Math.Min(end, _startAt + _length);
			}
			current = now < _stopAt ? Math.Max(0, now - _startAt) : 0;
			rest = end == int.MaxValue ? 0 : Math.Max(0, end - now);
			total = _length;
			loop = Loopped;
		}

		/// <summary>rest is the part that repeats: the whole task when the region loops.</summary>
		public void GetTaskInfoEx(string fileName, ETaskType type, out int rest, out int total, out int all)
		{
			total = all = ReadLength(fileName);
			rest = Loopped != 0 ? total : 0;
		}

		public void LoadTask(string fileName)
		{
			_length = fileName.Length == 0 ? 0 : ReadLength(fileName);
		}

		public int Alpha
		{
			get
			{
				int now = Now;
				if (now >= _fadeAt + _fadeLength)
				{
					return _toAlpha;
				}
				return now < _fadeAt ? _fromAlpha : _fromAlpha + (_toAlpha - _fromAlpha) * (now - _fadeAt) / _fadeLength;
			}
			set
			{
				_fromAlpha = _toAlpha = value;
			}
		}

		/// <summary>Fades from the alpha at frame start to toAlpha over duration frames.</summary>
		public void Interpolate(int start, int duration, int toAlpha)
		{
			_fromAlpha = Alpha;
			_toAlpha = toAlpha;
			_fadeAt = Now + start;
			_fadeLength = duration;
		}

		/// <summary>The task's length in frames; an unreadable task is the first title error.</summary>
		private int ReadLength(string fileName)
		{
			try
			{
				int items = 0;
				foreach (string line in File.ReadAllLines(fileName))
				{
					if (line.Trim().Length != 0)
					{
						items++;
					}
				}
				return (int)(items * _board.FrameRate);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.Message, E_TITLE_FIRST);
			}
		}

		private int Now
		{
			get { return _board.CurrentFrame; }
		}

		private const int E_TITLE_FIRST = unchecked((int)0x80042000);
		private ISLTitleServerTarget _board;
		private int _length;
		private int _startAt;
		private int _stopAt = int.MinValue;
		private int _fromAlpha = 255;
		private int _toAlpha = 255;
		private int _fadeAt;
		private int _fadeLength;
	}
}
