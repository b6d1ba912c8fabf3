/*
 * Pairs a category with its list of controls; Name is settable so ControlMap can rename a category
 * in place.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace RenreVia.Base.PropertyControls
{
    [DebuggerDisplay("{Name.Name}, {Controls.Count}")]
    public class NamedControlCategory
    {
        public NamedControlCategory(CategoryName name, List<IBasePropertyControl> list = null)
        {
            Name = name;
            // A given list is kept, not copied.
            Controls = list ?? new List<IBasePropertyControl>();
        }

        public CategoryName Name { get; set; }

        public List<IBasePropertyControl> Controls { get; }
    }
}
