using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace NormeVex.ViewModel
{
    /// <summary>
    /// Base of the view models: change notification, and work run on the UI dispatcher when one
    /// is set (inline when none is) or on the thread pool.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static Dispatcher Dispatcher { get; set; }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void InvokeAction(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(action, new object[0]);
            else
                action();
        }

        public static void QueueTask(Action action)
        {
            Task.Run(action);
        }
    }

    /// <summary>
    /// A view model over a stored object, the BackingStore.
    /// </summary>
    public abstract class ModelBase<T> : ModelBase
    {
        protected ModelBase()
        {
        }

        protected ModelBase(T data)
        {
            BackingStore = data;
        }

        public T BackingStore { get; protected set; }

        /// <summary>
        /// Writes the model's state back to its BackingStore.
        /// </summary>
        public virtual void UpdateBackingStore()
        {
        }

        /// <summary>
        /// The backing stores of the models, as an array.
        /// </summary>
        public static TB[] UpdateBackingStore<TM, TB>(IEnumerable<TM> models) where TM : ModelBase<TB>
        {
            return models.Select(m =>
            {
                m.UpdateBackingStore();
                return m.BackingStore;
            }).ToArray();
        }
    }
}
