/*
 * Gives mock camera features a name and a set of capability flags. The constructor marks every
 * feature as implemented, available, readable and writable, and subclasses can clear these through
 * the protected setters. Nothing here assigns Id, so it stays null. Refresh and ApplyValue do
 * nothing unless overridden.
 */
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// Base class for mock features
    /// </summary>
    public class FeatureBase
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        /// <param name="name"></param>
        protected FeatureBase(PropertyName name)
        {
            Name = name;
            IsImplemented = true;
            IsAvailable = true;
            IsReadable = true;
            IsWritable = true;
        }

        /// <inheritdoc />
        public PropertyName Name { get; set; }

        /// <inheritdoc />
        public bool IsImplemented { get; protected set; }

        /// <inheritdoc />
        public bool IsAvailable { get; protected set; }

        /// <inheritdoc />
        public bool IsReadable { get; protected set; }

        /// <inheritdoc />
        public bool IsWritable { get; protected set; }

        /// <inheritdoc />
        public string Id { get; private set; }
        
        /// <inheritdoc />
        public virtual void Refresh()
        {}

        /// <inheritdoc />
        public virtual void ApplyValue()
        { }
    }
}
