/*
 * Common base that gives every feature a name and implemented, available, readable and writable
 * flags. The flags all start true and only subclasses can change them. Refresh and ApplyValue are
 * empty hooks to override. Id stays null until a subclass sets it.
 */
using System;
using System.Drawing;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public class FeatureBase : IFeatureBase
    {
        protected FeatureBase(PropertyName name)
        {
            Name = name;
            IsImplemented = true;
            IsAvailable = true;
            IsReadable = true;
            IsWritable = true;
        }

        public PropertyName Name { get; protected set; }
        public bool IsImplemented { get; protected set; }
        public bool IsAvailable { get; protected set; }
        public bool IsReadable { get; protected set; }
        public bool IsWritable { get; protected set; }

        public string Id { get; protected set; }

        public virtual void Refresh()
        {
            //null implementation by default.
            //allow optional overriding by children
        }

        /// <summary>
        /// Reads the first space-separated token as "WxH"; e.g. "640x480 (VGA)" gives 640 by 480.
        /// Anything other than two integers around a single x returns null.
        /// </summary>
        public static Size? ParseResolution(string value)
        {
            var tokens = value.Trim().Split(' ');
            if (tokens.Length == 0) return null;

            var dimensions = tokens[0].Split('x');
            if (dimensions.Length != 2) return null;


            if (!int.TryParse(dimensions[0], out int width)) return null;
            if (!int.TryParse(dimensions[1], out int height)) return null;
            return new Size(width, height);
        }

        public virtual void ApplyValue()
        {
            // override in derived classes when needed.
        }
    }
}
