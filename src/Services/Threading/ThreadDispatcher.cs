/*
 * Starts one background STA thread that creates a WPF Dispatcher, installs a matching
 * synchronization context, initialises PluginApplication and then runs the dispatcher loop. The
 * constructor blocks until that thread signals, so Context is usable as soon as construction
 * returns. Work posted to Context runs on that thread, and Dispose shuts the loop down, which lets
 * the thread end.
 */
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows.Threading;

namespace Evleria.Galrolix.TextureGenerator.Services.Threading
{
    /// <summary>
    /// One STA thread that runs a WPF Dispatcher, on which the add-in's windows live, so that they
    /// never hold Revit's thread.
    /// </summary>
    [Export(typeof(IThreadDispatcher))]
    public class ThreadDispatcher : IThreadDispatcher, IDisposable
    {
        private readonly Dispatcher dispatcher;

        public ThreadDispatcher()
        {
            using var started = new ManualResetEventSlim();
            Dispatcher? created = null;
            var thread = new Thread(() =>
            {
                created = Dispatcher.CurrentDispatcher;
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(created));
                PluginApplication.Init();
                started.Set();
                Dispatcher.Run();
            })
            { IsBackground = true, Name = "Galrolix UI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Without this wait, created could still be null when it is read below.
            started.Wait();
            dispatcher = created!;
            Context = new DispatcherSynchronizationContext(dispatcher);
        }

        public SynchronizationContext Context { get; }

        public void Dispose()
        {
            dispatcher.InvokeShutdown();
        }
    }
}
