/*
 * Keeps a name-to-window dictionary, locked on itself, and builds windows through the factory
 * either on the calling thread or by posting to the dispatcher thread's context. A name maps to
 * null from the call until its window exists, and is removed when the window closes or its
 * creation throws; the Closed handler then passes whether DialogResult was true to continueWith.
 * Closing runs on each window's own dispatcher, so any thread can call it.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Evleria.Galrolix.TextureGenerator.Services.Threading;

namespace Evleria.Galrolix.TextureGenerator.Services.WindowController
{
    /// <summary>
    /// Opens the add-in's windows, on the dispatcher thread when asked, and keeps them by name while
    /// they are open. continueWith runs once a window has closed.
    /// </summary>
    [Export(typeof(IWindowController))]
    public class WindowController : IWindowController
    {
        private readonly IWindowFactory factory;
        private readonly IThreadDispatcher dispatcher;
        private readonly Dictionary<string, Window?> openWindows = new();

        [ImportingConstructor]
        public WindowController(IWindowFactory factory, IThreadDispatcher dispatcher)
        {
            this.factory = factory;
            this.dispatcher = dispatcher;
        }

        public List<string> OpenWindows()
        {
            // A copy made under the lock, so callers can enumerate it while windows open and
            // close.
            lock (openWindows) return openWindows.Keys.ToList();
        }

        public void OpenWebviewWindow(string name, object vm, bool asBlocking, bool useDispatcher, Action<bool> continueWith = null)
        {
            Open(name, () =>
            {
                var window = factory.GetWebviewWindow();
                window.DataContext = vm;
                return window;
            }, asBlocking, useDispatcher, continueWith);
        }

        public void OpenContentWindow(string name, object vm, bool asBlocking, bool useDispatcher)
        {
            Open(name, () =>
            {
                var window = factory.GetContentWindow();
                window.DataContext = vm;
                window.Content = vm;
                return window;
            }, asBlocking, useDispatcher, null);
        }

        public void CloseWebview()
        {
            // Works on that copy because each window's Closed handler removes its entry from the
            // dictionary.
            foreach (var name in OpenWindows())
            {
                CloseWebview(name);
            }
        }

        public void CloseWebview(string name)
        {
            Window? window;
            // A name whose window is not created yet maps to null, so nothing is closed for it.
            lock (openWindows) openWindows.TryGetValue(name, out window);
            window?.Dispatcher.Invoke(window.Close);
        }

        private void Open(string name, Func<Window> create, bool asBlocking, bool useDispatcher, Action<bool>? continueWith)
        {
            // Listed at once, so that a second command sees it before the dispatcher has made it.
            lock (openWindows) openWindows[name] = null;
            void Show()
            {
                try
                {
                    var window = create();
                    lock (openWindows) openWindows[name] = window;
                    window.Closed += (s, e) =>
                    {
                        lock (openWindows) openWindows.Remove(name);
                        // DialogResult stays null for a window shown with Show or closed without a
                        // result, which passes false.
                        continueWith?.Invoke(window.DialogResult == true);
                    };
                    if (asBlocking) window.ShowDialog(); else window.Show();
                }
                catch
                {
                    lock (openWindows) openWindows.Remove(name);
                    throw;
                }
            }
            // Posting returns at once, so an exception from create or Show surfaces on the
            // dispatcher thread rather than reaching the caller.
            if (useDispatcher) dispatcher.Context.Post(_ => Show(), null); else Show();
        }
    }
}
