using System;

namespace RenreVia.Base
{
	public interface ITargetBuffer : IDisposable
	{
		/// <summary>
		/// Buffer points at native memory, and rows are Stride bytes apart.
		/// </summary>
		IntPtr Buffer { get; }
        int Stride { get; }

        /// <summary>
        /// The raw object that this buffer wraps
        /// </summary>
        object RawBuffer { get; }
	}
}
