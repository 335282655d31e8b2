using Evleria.Galrolix.TextureGenerator.Services.Threading;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;

namespace Evleria.Galrolix.TextureGenerator.Tests;

/// <summary>Stands in for the WPF window controller: it records what would have opened and closed.</summary>
internal class WindowControllerDouble : IWindowController
{
    public readonly List<(string Name, object ViewModel)> Opened = new();
    public int Closed;

    public List<string> OpenWindows() => new();

    public void OpenWebviewWindow(string name, object vm, bool asBlocking, bool useDispatcher, Action<bool> continueWith = null)
    {
        lock (Opened) Opened.Add((name, vm));
    }

    public void OpenContentWindow(string name, object vm, bool asBlocking, bool useDispatcher) => OpenWebviewWindow(name, vm, asBlocking, useDispatcher);

    public void CloseWebview() => Interlocked.Increment(ref Closed);

    public void CloseWebview(string name) => Interlocked.Increment(ref Closed);
}

/// <summary>Stands in for the WPF dispatcher thread.</summary>
internal class ThreadDispatcherDouble : IThreadDispatcher
{
    public SynchronizationContext Context { get; } = new();

    public void Dispose() { }
}
