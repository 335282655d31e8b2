/*
 * Units of work that receive a UIApplication. A subclass's Execute runs its delegate and then
 * signals Completed, while SetError stores an exception and also signals Completed. A waiter
 * therefore wakes in both cases and can call ReThrowIfNeeded to surface a failure. Cancellation
 * flows through CancellationToken, which QueueItemFunction hands to its delegate.
 */
using Autodesk.Revit.UI;
using System;
using System.Threading;

namespace Evleria.Galrolix.TextureGenerator.Services.EventManager
{
    public abstract class QueueItem
    {
        public abstract void Execute(UIApplication application);
        public AutoResetEvent Completed { get; set; }
        public CancellationToken CancellationToken { get; set; }
        private Exception exception;
        private CancellationTokenSource cancellationSource;

        public QueueItem()
        {
            // An AutoResetEvent starts unsignaled and releases one waiter per Set before resetting
            // itself.
            Completed = new AutoResetEvent(false);
            cancellationSource = new CancellationTokenSource();
            this.CancellationToken = cancellationSource.Token;
        }

        /// <summary>
        /// Passing a shared source lets one Cancel call cancel every item built from it.
        /// </summary>
        public QueueItem(CancellationTokenSource cancellationSource)
        {
            Completed = new AutoResetEvent(false);
            this.cancellationSource = cancellationSource;
            this.CancellationToken = cancellationSource.Token;
        }

        public void Cancel()
        {
            cancellationSource?.Cancel();
        }

        internal void SetError(Exception ex)
        {
            exception = ex;
            Completed.Set();
        }

        public void ReThrowIfNeeded()
        {
            // A plain throw of the stored object replaces that exception's original stack trace.
            if (exception != null)
                throw exception;
        }
    }

    public class QueueItemAction : QueueItem
    {
        public Action<UIApplication> ActionToExecute { get; set; }

        public override void Execute(UIApplication application)
        {
            ActionToExecute(application);
            Completed.Set();
        }
    }

    public class QueueItemFunction<T1> : QueueItem
    {
        public Func<UIApplication, CancellationToken, T1> FunctionToExecute { get; set; }
        public T1 Result { get; set; }

        public override void Execute(UIApplication application)
        {
            // If the delegate throws, Completed is not set here, so the caller must report the
            // failure through SetError or a waiter stays blocked.
            Result = FunctionToExecute(application, CancellationToken);
            Completed.Set();
        }
    }
}
