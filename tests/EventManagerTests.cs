/*
 * Checks the external-event queue of RevitExternalEventManager. Enqueued items run in order with
 * the session's UIApplication, and each item's Completed handle is signalled when it finishes. A
 * failure or a cancellation reaches the waiter through ReThrowIfNeeded. Every wait is bounded by
 * Wait, so a stuck queue fails the test instead of hanging the run.
 */
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class EventManagerTests
{
    /// <summary>
    /// WaitOne returns false when this runs out, which the Assert.True calls turn into a failure.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly UIApplication app = TestHost.App;
    private readonly RevitExternalEventManager manager = new();

    [Fact]
    public void ItemsRunInOrderWithTheApplicationAndAFunctionGivesItsResult()
    {
        var seen = new List<(int, UIApplication)>();
        var items = Enumerable.Range(1, 3)
            .Select(i => new QueueItemAction { ActionToExecute = app => seen.Add((i, app)) }).ToList();
        var function = new QueueItemFunction<int> { FunctionToExecute = (app, ct) => 42 };

        items.ForEach(manager.EnqueueItem);
        manager.EnqueueItem(function);

        // Every handle is waited on before seen is read, since the actions fill seen only when the
        // queue runs them.
        Assert.All(items, i => Assert.True(i.Completed.WaitOne(Wait)));
        Assert.True(function.Completed.WaitOne(Wait));
        Assert.Equal(new[] { 1, 2, 3 }, seen.Select(s => s.Item1));
        Assert.All(seen, s => Assert.Same(app, s.Item2));
        Assert.Equal(42, function.Result);
    }

    [Fact]
    public void AThrowingItemReleasesItsWaiterAndRethrowsOnTheCallersThread()
    {
        var item = new QueueItemFunction<int> { FunctionToExecute = (app, ct) => throw new InvalidOperationException("no document") };

        manager.EnqueueItem(item);

        Assert.True(item.Completed.WaitOne(Wait));
        Assert.Equal("no document", Assert.Throws<InvalidOperationException>(item.ReThrowIfNeeded).Message);
    }

    [Fact]
    public void ACancelledItemIsNotRunAndItsWaiterGetsTheCancellation()
    {
        bool ran = false;
        var item = new QueueItemAction { ActionToExecute = app => ran = true };
        // The item is cancelled before it is enqueued, so the queue must skip the action and still
        // signal Completed.
        item.Cancel();

        manager.EnqueueItem(item);

        Assert.True(item.Completed.WaitOne(Wait));
        Assert.Throws<OperationCanceledException>(item.ReThrowIfNeeded);
        Assert.False(ran);
    }
}
