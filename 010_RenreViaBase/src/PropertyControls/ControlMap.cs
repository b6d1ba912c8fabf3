using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A map of all available controls organised by category
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]

    public class ControlMap : IEnumerable<NamedControlCategory>
    {
        /// <summary>
        /// List order is display order. New categories always go to the end.
        /// </summary>
        private readonly List<NamedControlCategory> _cats = new List<NamedControlCategory>();

        /// <summary>
        /// All the group names, defines the order in the grid
        /// </summary>
        public IEnumerable<CategoryName> CategoryNames
        {
            get
            {
                return _cats.Select(x => x.Name);
            }
        }

        /// <summary>
        /// Get all controls for a given category
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public List<IBasePropertyControl> GetCategory(CategoryName sectionName)
        {
            // A missing category is created empty at the end, so this never returns null, unlike
            // the indexer.
            if (!ContainsKey(sectionName))
            {
                _cats.Add(new NamedControlCategory(sectionName));
            }

            return this[sectionName];
        }

        /// <summary>
        /// Get all the controls within a named section
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public List<IBasePropertyControl> this[CategoryName categoryName]
        {
            get
            {
                // Returns null for an unknown category. If two categories share a name, only the
                // first is ever seen.
                var cat = _cats.FirstOrDefault(x => x.Name == categoryName);
                return cat?.Controls;
            }
        }

        /// <summary>
        /// Check if the group contains a given name
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public bool ContainsKey(CategoryName sectionName)
        {
            return _cats.Any(x => x.Name == sectionName);
        }

        /// <summary>
        /// Grab a control by its Id
        /// </summary>
        public IBasePropertyControl Find(CommonPropertyIDs id)
        {
            // Searches categories in display order and returns the first match, or null if no
            // control has this Id.
            return _cats.SelectMany(x => x.Controls).FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Rename an existing group of controls
        /// </summary>
        public void RenameCategory(CategoryName old, CategoryName newName)
        {
            // An unknown old name is ignored. Renaming to a name already in use leaves two
            // categories with that name.
            if (ContainsKey(old))
            {
                var cat = _cats.First(x => x.Name == old);
                cat.Name = newName;
            }
        }

        public void RenameCategory(IEnumerable<CommonPropertyIDs> identifyingIds, CategoryName newName)
        {
            // Takes the first Id, in the given order, that any control has. Later Ids are not used
            // once one is found.
            var found = identifyingIds.Select(Find).FirstOrDefault(x => x != null);
            if (found != null)
            {
                // Finds the first category holding that control, then renames by name, so the
                // first category carrying that name is the one changed.
                var catName = _cats.Select(x => x.Name).First(x => this[x].Any(y => y.Id == found.Id));
                RenameCategory(catName, newName);
            }
        }

        public void RenameCategory(IEnumerable<PropertyName> names, CategoryName newName)
        {
            var nm = names.ToList();
            foreach (var cat in _cats.Select(x => x.Name))
            {
                // Only the first category containing a matching control is renamed; the loop stops
                // there.
                if (this[cat].Any(x => nm.Contains(x.Name)))
                {
                    RenameCategory(cat, newName);
                    return;
                }
            }
        }

        public IEnumerator<NamedControlCategory> GetEnumerator()
        {
            return _cats.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(CategoryName groupName, List<IBasePropertyControl> list)
        {
            // No duplicate check: adding a name that already exists hides the new category from
            // the indexer.
            _cats.Add(new NamedControlCategory(groupName, list));
        }
    }
}
