/*
 * Declares what a write-queue device exposes: events for entries added and removed, entry removal,
 * and a WPF dispatcher.
 */
using System;
using System.Windows.Threading;

namespace FenroRa
{
    public interface WriteQueueDevice
    {
        event EventHandler<WriteQueueObjectEventArgs> WriteQueueAdded;
        event EventHandler<WriteQueueObjectEventArgs> WriteQueueRemoved;

        void RemoveQueueObject(WriteQueueObject Object);

        Dispatcher eventInvoker { get; }
    }
}
