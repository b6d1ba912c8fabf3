/*
 * Base description for still-image writers: IsVideo is fixed to false, and every other format
 * detail, the writer type and the readable extensions are left to subclasses.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
	internal abstract class GdiPlusFileWriterInfo : IFileWriterInfo
	{
        public abstract ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement,
			int significantBitDepth, int colourPlanes);

        public abstract string Description { get; }

		public abstract string Extension { get; }

        public bool IsVideo => false;

        public abstract Type GetWriterType();

        public abstract bool CanReadExtension(string extension);

        public abstract IEnumerable<string> GetReadableExtensions();
    }
}
