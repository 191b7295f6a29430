/*
 * Raises the collection's change notifications on the SynchronizationContext that was current when
 * the collection was built, so changes made from another thread still reach their handlers on that
 * context.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace ralletia
{
    /// <summary>
    /// 跨线程修改时, 在创建它的线程的 SynchronizationContext 上发出通知
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            Raise(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            Raise(() => base.OnPropertyChanged(e));
        }

        private void Raise(Action raise)
        {
            // With no captured context, or when already on it, the notification runs directly.
            // Otherwise Send blocks the modifying thread until the handler has run on the captured
            // context.
            if (_context == null || SynchronizationContext.Current == _context)
                raise();
            else
                _context.Send(_ => raise(), null);
        }
    }
}
