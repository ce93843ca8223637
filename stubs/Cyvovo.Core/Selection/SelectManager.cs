// Stand-in for the maker's selection framework: the application's one current selection, which
// every view follows and changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyvovo.Core.Selection
{
    public enum ItemCombinationMethod
    {
        /// <summary>The chosen items are added to the current selection.</summary>
        Add,

        /// <summary>The chosen items become the selection, as a click in a view does.</summary>
        AddToSelection
    }

    /// <summary>An object in a selection; equal to another for the same object.</summary>
    public class SelectedItemBase
    {
        public SelectedItemBase(object objectItem)
        {
            ObjectItem = objectItem;
        }

        public object ObjectItem { get; }

        public override bool Equals(object obj)
        {
            return obj is SelectedItemBase other && Equals(other.ObjectItem, ObjectItem);
        }

        public override int GetHashCode()
        {
            return ObjectItem?.GetHashCode() ?? 0;
        }
    }

    public class ReadOnlySelectionSet : IEnumerable<SelectedItemBase>
    {
        protected readonly List<SelectedItemBase> m_Items = new List<SelectedItemBase>();

        public int Count => m_Items.Count;

        public object FirstObjectItem => m_Items.FirstOrDefault()?.ObjectItem;

        public bool Contains(SelectedItemBase item)
        {
            return m_Items.Contains(item);
        }

        public IEnumerator<SelectedItemBase> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SelectionSet : ReadOnlySelectionSet
    {
        public void Add(object objectItem)
        {
            var item = new SelectedItemBase(objectItem);
            if (!m_Items.Contains(item)) m_Items.Add(item);
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(ReadOnlySelectionSet selectionSet)
        {
            SelectionSet = selectionSet;
        }

        public ReadOnlySelectionSet SelectionSet { get; }
    }

    public class SelectManager
    {
        public static SelectManager Instance { get; } = new SelectManager();

        public event EventHandler<SelectionChangedEventArgs> CurrentSelectionChanged;

        public ReadOnlySelectionSet CurrentSelection { get; private set; } = new SelectionSet();

        public void MultipleItemsChosen(SelectionSet items, ItemCombinationMethod method)
        {
            var selection = new SelectionSet();
            if (method == ItemCombinationMethod.Add)
            {
                foreach (SelectedItemBase item in CurrentSelection) selection.Add(item.ObjectItem);
            }
            foreach (SelectedItemBase item in items) selection.Add(item.ObjectItem);

            CurrentSelection = selection;
            CurrentSelectionChanged?.Invoke(this, new SelectionChangedEventArgs(selection));
        }
    }
}
