using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using RenreVia.Base.Interfaces;
using RenreVia.Models;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// A toolbar combo box: the names in Items, and the selected name. Setting SelectedItem to a
    /// new value raises SelectionChanged; the same value again raises nothing.
    /// </summary>
    public class ToolbarComboViewModel : ToolbarButtonViewModel
    {
        private string _selectedItem;

        public ToolbarComboViewModel(Func<bool> enabled) : base(enabled)
        {
            Items.CollectionChanged += (s, e) => ItemsCollectionChanged?.Invoke(this, e);
        }

        public ObservableCollection<INamed> Items { get; } = new ObservableCollection<INamed>();

        public string SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value == _selectedItem)
                    return;
                var old = _selectedItem;
                _selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs<string> { OldSelection = old, NewSelection = value });
            }
        }

        /// <summary>
        /// Replaces the items only when the names differ, so listeners see no change for a
        /// rebuild that gives the same list.
        /// </summary>
        public void SetItems(IEnumerable<INamed> items)
        {
            var list = items.ToList();
            if (list.Select(x => x.Name).SequenceEqual(Items.Select(x => x.Name)))
                return;
            Items.Clear();
            foreach (var item in list)
                Items.Add(item);
        }

        public event NotifyCollectionChangedEventHandler ItemsCollectionChanged;

        public event EventHandler<SelectionChangedEventArgs<string>> SelectionChanged;
    }
}
