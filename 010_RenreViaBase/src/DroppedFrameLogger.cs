/*
 * Keeps static per-type counts of dropped frames and logs every non-zero count when the number of
 * calls reaches a threshold. The threshold doubles after each log.
 */
using System;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
	public class DroppedFrameLogger
	{
		static int[] _counts;
		static int _threshold;
		
		static readonly object LogLock = new object();
		static int _total;

		static DroppedFrameLogger()
		{
			Initialize();
		}

		static void Initialize()
		{
			_counts = new int[Enum.GetValues(typeof(DroppedFrameType)).Length];
			_threshold = 2;
			_total = 0;
		}
		
		public static void Reset()
		{
			Initialize();
		}

		public static void Count(DroppedFrameType type, int count = 1)
		{
			System.Threading.Interlocked.Add(ref _counts[(int)type], count);

			var total = System.Threading.Interlocked.Increment(ref _total);
			// The total grows by one per call, whatever count is passed. With the threshold
			// starting at 2, logging happens on calls 2, 4, 8, 16 and so on.
			if(total >= _threshold)
			{
				lock(LogLock)
				{

					_threshold *= 2; //increase threshold exponentially to avoid spamming the log file
					for (int i = 0; i < _counts.Length; i++)
					{
						if(_counts[i] > 0) Logger.Info($"Dropped frames : {_counts[i]} of type {(DroppedFrameType)i}");
					}
				}
			}
		}
	}
}
