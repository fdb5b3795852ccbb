using System;
using System.ComponentModel;
using System.Threading;

namespace FenroRa
{
    public class WriteQueueObjectEventArgs : EventArgs
    {
        public readonly WriteQueueObject obj;
        public WriteQueueObjectEventArgs(WriteQueueObject obj)
        {
            this.obj = obj;
        }
    }

    /// <summary>
    /// One write waiting in the queue for its device (Target). Running it calls Execute, which may
    /// block until the device answers; a failure is kept in Error, and a successful run asked to
    /// remove the entry hands it to Target.RemoveQueueObject, which takes it off the queue.
    /// </summary>
    public abstract class WriteQueueObject : INotifyPropertyChanged, Helpers.IDeleted
    {
        public IWriteQueueDevice Target { get; protected set; }
        public string Description { get; protected set; }
        public override string ToString()
        {
            return Description;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Deleted { get; private set; }
        public virtual void Delete()
        {
            if (Deleted) return;
            Deleted = true;
            NotifyPropertyChanged("Deleted");
        }

        string _Error;
        /// <summary>
        /// Null while the last run did not fail.
        /// </summary>
        public string Error
        {
            get { return _Error; }
            private set { if (_Error == value) return; _Error = value; NotifyPropertyChanged("Error"); }
        }
        public void ClearError()
        {
            Error = null;
        }

        protected abstract void Execute();

        /// <summary>
        /// Runs the write now; its exception reaches the caller and the queue is not touched.
        /// </summary>
        public void ExecuteDirect()
        {
            Execute();
        }

        public void RunSync(bool RemoveOnSuccess)
        {
            try
            {
                Execute();
                if (RemoveOnSuccess)
                    Target.RemoveQueueObject(this);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
        }

        public void RunAsync(bool RemoveOnSuccess)
        {
            Thread th = new Thread(() => RunSync(RemoveOnSuccess));
            th.Name = "Write queue: " + Description;
            th.Start();
        }

        /// <summary>
        /// Subclasses append their own lines to this one.
        /// </summary>
        public virtual string Serialize()
        {
            return GetType().FullName + "\n";
        }
    }
}
