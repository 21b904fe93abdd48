namespace IpeEngCtrlLib.Tests;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

// A connection point container for the provider tests whose answers a test sets: it records the
// lookups and Unadvise calls, can refuse a lookup or an Advise, and calls its sinks on demand.
internal sealed class TestConnectionPoint : IConnectionPointContainer, IConnectionPoint
{
    public readonly List<Guid> Lookups = new List<Guid>();
    public readonly List<int> Unadvised = new List<int>();
    public readonly Dictionary<int, _IEngineEvents> Sinks = new Dictionary<int, _IEngineEvents>();
    public bool RefuseLookup, RefuseAdvise;
    private int lastCookie;

    // The provider, built the way the runtime builds it for the COM class.
    public _IEngineEvents_Event CreateProvider() => (_IEngineEvents_Event)Activator.CreateInstance(
        typeof(_IEngineEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider, this);

    public void RunCompleted() => Sinks.Values.ToList().ForEach(sink => sink.RunCompleted());

    public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
    {
        Lookups.Add(riid);
        if (RefuseLookup)
        {
            throw new COMException("refused", unchecked((int)0x80040200));
        }
        ppCP = this;
    }

    public void Advise(object pUnkSink, out int pdwCookie)
    {
        if (RefuseAdvise)
        {
            throw new COMException("refused", unchecked((int)0x80040202));
        }
        pdwCookie = ++lastCookie;
        Sinks.Add(pdwCookie, (_IEngineEvents)pUnkSink);
    }

    public void Unadvise(int dwCookie)
    {
        Unadvised.Add(dwCookie);
        Sinks.Remove(dwCookie);
    }

    public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotSupportedException();
    public void EnumConnections(out IEnumConnections ppEnum) => throw new NotSupportedException();
    public void GetConnectionInterface(out Guid pIID) => pIID = typeof(_IEngineEvents).GUID;
    public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = this;
}
