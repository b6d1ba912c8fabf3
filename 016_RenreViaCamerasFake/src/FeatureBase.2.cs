/*
 * Common state for the fake features: a settable name and availability flags that all start true,
 * so each fake feature appears implemented, available, readable and writable.
 */
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
	public class FeatureBase
	{
        protected FeatureBase(PropertyName name)
        {
            this.Name = name;
            this.IsImplemented = true;
            this.IsAvailable = true;
            this.IsReadable = true;
            this.IsWritable = true;
        }
		/// <summary>
		/// Settable so features built with a placeholder name can be renamed in an object
		/// initializer.
		/// </summary>
		public PropertyName Name { get; set; }

		public bool IsImplemented { get; protected set; }

		public bool IsAvailable { get; protected set; }

		public bool IsReadable { get; protected set; }

		public bool IsWritable { get; protected set; }
		public string Id { get; private set; }
		public virtual void Refresh()
		{
		}
	}
}
