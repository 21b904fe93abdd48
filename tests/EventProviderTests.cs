/*
 * Checks how handlers added to and removed from the engine's COM events map onto sinks advised on
 * a connection point. The constructor loads a one-line inspection so that Run can drive
 * StandInEngine into raising RunCompleted. The other tests build the runtime's event provider over
 * TestConnectionPoint, whose lookups and Advise calls a test can refuse and whose sinks and
 * unadvised cookies the tests inspect.
 */
namespace IpeEngCtrlLib.Tests;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IpeEngCtrlLib.StandIn;
using Xunit;

// The rules of the event provider and its sinks. Every test that removes a handler keeps another
// one subscribed, so that no removal is the last of all.
public class EventProviderTests : IDisposable
{
    private readonly StandInEngine standIn = new StandInEngine(1, 8, 8, 1);
    private readonly Engine engine;
    private readonly string file = Path.GetTempFileName();
    /// <summary>
    /// Only the tests that build a provider directly use it, and each test gets a fresh one.
    /// </summary>
    private readonly TestConnectionPoint point = new TestConnectionPoint();

    public EventProviderTests()
    {
        engine = standIn;
        File.WriteAllText(file, "gain=1");
        // Loaded here so that InvModeSet in Run finds an inspection instead of returning
        // I_BAD_COND.
        engine.InvLoad(file);
    }

    public void Dispose()
    {
        standIn.Dispose();
        File.Delete(file);
    }

    private void Run() => engine.InvModeSet(I_MODE.I_EXE_MODE_ONCE);

    [Fact]
    public void RemovingOneOfTwoHandlersKeepsTheOtherAndDropsItsSink()
    {
        int first = 0, second = 0;
        _IEngineEvents_RunCompletedEventHandler firstHandler = () => first++;
        engine.RunCompleted += firstHandler;
        engine.RunCompleted += () => second++;
        Run();
        Assert.Equal((1, 1), (first, second));

        // Removing a handler unadvises only that delegate's sink, and the other handler keeps
        // running.
        engine.RunCompleted -= firstHandler;
        Run();
        Assert.Equal((1, 2), (first, second));
        // The first handler's sink, advised under cookie 1, is no longer held by the engine.
        Assert.Throws<COMException>(() => ((IConnectionPoint)standIn).Unadvise(1));
    }

    [Fact]
    public void AHandlerAddedTwiceRunsTwiceAndIsRemovedTwice()
    {
        int calls = 0;
        _IEngineEvents_RunCompletedEventHandler handler = () => calls++;
        // Keeps another handler subscribed, so removing both RunCompleted handlers is never the
        // last removal of all.
        engine.ReporterClear += () => { };
        engine.RunCompleted += handler;
        engine.RunCompleted += handler;
        Run();
        Assert.Equal(2, calls);

        // Each += advises its own sink, so one -= drops one of the two and the count goes from 2
        // to 3; the second -= stops the calls.
        engine.RunCompleted -= handler;
        Run();
        Assert.Equal(3, calls);
        engine.RunCompleted -= handler;
        Run();
        Assert.Equal(3, calls);
    }

    [Fact]
    public void RemovingAHandlerNotAddedToThatEventChangesNothing()
    {
        int calls = 0;
        void Count() => calls++;
        // Removing a handler before it is added, removing a different lambda with the same body,
        // or removing the method from other events unadvises nothing, so the single added handler
        // still runs once.
        engine.RunCompleted -= Count;
        engine.RunCompleted += Count;
        engine.RunCompleted -= () => calls++;
        engine.RunStop -= Count;
        engine.ReporterClear -= Count;
        Run();
        Assert.Equal(1, calls);
    }

    [Fact]
    public void TheConnectionPointIsLookedUpOnceForTheEventInterface()
    {
        _IEngineEvents_Event events = point.CreateProvider();
        events.RunCompleted += () => { };
        events.AfterLoad += name => { };
        events.RunCompleted += () => { };
        // The provider looks up the connection point once, for the event interface's GUID, while
        // each of the three handlers still gets its own sink.
        Assert.Equal(new[] { new Guid("541F0E4C-A356-442F-8B9C-36A34A4B9F0F") }, point.Lookups);
        Assert.Equal(3, point.Sinks.Count);
    }

    [Fact]
    public void AFailedLookupThrowsAdvisesNothingAndIsTriedAgain()
    {
        int calls = 0;
        _IEngineEvents_Event events = point.CreateProvider();
        point.RefuseLookup = true;
        // The lookup's COMException reaches the caller and no sink is advised. The next += looks
        // the connection point up again, which makes two lookups.
        Assert.Throws<COMException>(() => events.RunCompleted += () => calls++);
        Assert.Empty(point.Sinks);

        point.RefuseLookup = false;
        events.RunCompleted += () => calls++;
        point.RunCompleted();
        Assert.Equal((2, 1), (point.Lookups.Count, calls));
    }

    [Fact]
    public void AFailedAdviseThrowsAndListsNoSink()
    {
        int refused = 0, later = 0;
        _IEngineEvents_RunCompletedEventHandler refusedHandler = () => refused++;
        _IEngineEvents_Event events = point.CreateProvider();
        events.RunStop += () => { };
        point.RefuseAdvise = true;
        // A refused Advise throws and keeps no record of the handler, so removing it later calls
        // Unadvise on nothing.
        Assert.Throws<COMException>(() => events.RunCompleted += refusedHandler);

        point.RefuseAdvise = false;
        events.RunCompleted -= refusedHandler;
        Assert.Empty(point.Unadvised);
        events.RunCompleted += () => later++;
        point.RunCompleted();
        Assert.Equal((0, 1), (refused, later));
    }
}
