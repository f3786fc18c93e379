/*
 * Passes straight through to the framework ObservableCollection; the second constructor starts
 * with a copy of the items.
 */
using System.Collections.Generic;

namespace NormeVex.Collections
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
