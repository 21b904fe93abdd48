/*
 * Turns the engine's COM connection-point callbacks into ordinary .NET events. Each time a handler
 * is added to one of the provider's events, the provider finds the engine's connection point if it
 * has none, creates a fresh sink holding only that handler, and registers the sink with Advise,
 * storing the returned cookie on it. The engine then calls every callback on every registered
 * sink, and each sink forwards only the callback whose delegate it holds. Removing a handler finds
 * its sink and unregisters it by cookie. When the removed sink was the last one, the connection
 * point is released, so the next add starts over.
 */
namespace IpeEngCtrlLib {
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Receives the engine's callbacks, with one instance per subscribed handler. The provider sets
    /// only one delegate field on each instance, so the other callbacks on that instance hit a null
    /// check and do nothing. ClassInterface None exposes only the implemented interface to COM, and
    /// FHidden keeps the type out of type-library browsers.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IEngineEvents_SinkHelper : _IEngineEvents {
        /// <summary>
        /// Registration token returned by Advise, which the provider passes back to Unadvise to
        /// detach exactly this sink. It stays zero until Advise has run.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// The delegate fields are public so the provider can assign one after construction and
        /// read it when matching a handler to remove. A null field means this sink ignores that
        /// callback.
        /// </summary>
        public _IEngineEvents_RunCompletedEventHandler m_RunCompletedDelegate;
        public _IEngineEvents_ReporterDisplayEventHandler m_ReporterDisplayDelegate;
        public _IEngineEvents_ReporterClearEventHandler m_ReporterClearDelegate;
        public _IEngineEvents_OnRunErrorEventHandler m_OnRunErrorDelegate;
        public _IEngineEvents_RunStopEventHandler m_RunStopDelegate;
        public _IEngineEvents_UserProgramEventEventHandler m_UserProgramEventDelegate;
        public _IEngineEvents_BeforeLoadEventHandler m_BeforeLoadDelegate;
        public _IEngineEvents_AfterLoadEventHandler m_AfterLoadDelegate;

        /// <summary>
        /// Called by the engine on every registered sink when a run completes, but only a sink
        /// created by the RunCompleted add holds a delegate to invoke.
        /// </summary>
        public void RunCompleted() {
            // The provider assigns the delegate only after Advise returns, so a callback arriving
            // in that gap finds null and is skipped instead of throwing.
            if (m_RunCompletedDelegate != null) {
                m_RunCompletedDelegate();
            }
        }

        /// <summary>
        /// Passes the engine's text to the handler exactly as received, including null or empty
        /// strings.
        /// </summary>
        public void ReporterDisplay(string szText) {
            if (m_ReporterDisplayDelegate != null) {
                m_ReporterDisplayDelegate(szText);
            }
        }

        /// <summary>
        /// Takes no arguments; it only signals the handler subscribed to ReporterClear.
        /// </summary>
        public void ReporterClear() {
            if (m_ReporterClearDelegate != null) {
                m_ReporterClearDelegate();
            }
        }

        /// <summary>
        /// Hands the engine's status value through unchanged; nothing here inspects or converts it.
        /// </summary>
        public void OnRunError(I_EXEC_ERROR Status) {
            if (m_OnRunErrorDelegate != null) {
                m_OnRunErrorDelegate(Status);
            }
        }

        public void RunStop() {
            if (m_RunStopDelegate != null) {
                m_RunStopDelegate();
            }
        }

        /// <summary>
        /// The integer is passed on as is; this class gives it no meaning.
        /// </summary>
        public void UserProgramEvent(int Event) {
            if (m_UserProgramEventDelegate != null) {
                m_UserProgramEventDelegate(Event);
            }
        }

        /// <summary>
        /// Carries no file name, so a handler that needs the name must wait for AfterLoad.
        /// </summary>
        public void BeforeLoad() {
            if (m_BeforeLoadDelegate != null) {
                m_BeforeLoadDelegate();
            }
        }

        /// <summary>
        /// Forwards the name of the loaded file as the engine supplied it.
        /// </summary>
        public void AfterLoad(string bstrFileName) {
            if (m_AfterLoadDelegate != null) {
                m_AfterLoadDelegate(bstrFileName);
            }
        }

        /// <summary>
        /// Only code in this assembly can create sinks. Every field starts at zero or null, so a
        /// new sink forwards nothing until the provider assigns one delegate.
        /// </summary>
        internal _IEngineEvents_SinkHelper() {
            m_dwCookie = 0;
            m_RunCompletedDelegate = null;
            m_ReporterDisplayDelegate = null;
            m_ReporterClearDelegate = null;
            m_OnRunErrorDelegate = null;
            m_RunStopDelegate = null;
            m_UserProgramEventDelegate = null;
            m_BeforeLoadDelegate = null;
            m_AfterLoadDelegate = null;
        }
    }

    /// <summary>
    /// Holds the engine's connection-point container and the list of live sinks, and implements
    /// each event's add and remove by creating or retiring a sink. Every accessor holds the monitor
    /// on this instance while it touches that state.
    /// </summary>
    internal sealed class _IEngineEvents_EventProvider : _IEngineEvents_Event, IDisposable {
        /// <summary>
        /// Set once by the constructor and used by Init whenever the connection point has to be
        /// found again.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Live sinks in subscription order. The list is null before the first add and again after
        /// the last removal, which is why every remove checks it first.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means the connection point has not been found yet or was already released, and
        /// every add calls Init when it sees null.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the engine's event interface by its interface ID, keeps the connection point,
        /// and starts an empty sink list. Only add accessors call it, while they hold the lock, so
        /// two threads cannot both initialize.
        /// </summary>
        private void Init() {
            // The interface ID of the engine's event interface.
            Guid iid = typeof(_IEngineEvents).GUID;
            // If the container does not offer this interface, the call fails with a COM exception.
            // The exception propagates out of the add accessor after its finally releases the
            // lock, and the field stays null.
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// RunCompleted shows the full subscription pattern; the other seven events repeat it with
        /// their own delegate field.
        /// </summary>
        public event _IEngineEvents_RunCompletedEventHandler RunCompleted {
            add {
                // Locking the provider itself keeps concurrent adds and removes from racing on
                // Init, the list or the connection point.
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    // This branch runs for the first subscriber, or for the first subscriber after
                    // the last one was removed.
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // The sink is listed only after Advise succeeds, so a failed Advise leaves no
                    // stale entry in the list.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_RunCompletedDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    // Exit runs in the finally block, so the lock is released even when Init or
                    // Advise throws.
                    System.Threading.Monitor.Exit(this);
                }
            }
            // Detaches only the first sink whose RunCompleted delegate equals the handler and then
            // stops. A handler added twice has two sinks and must be removed twice. Removing a
            // handler that was never added, or removing after every handler is gone, does nothing.
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        // The count is read before RemoveAt, but the loop breaks right after the
                        // removal, so it never indexes past the shortened list.
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // Delegate equality compares target and method, so a new delegate for
                            // the same method on the same object matches the stored one.
                            if (helper.m_RunCompletedDelegate != null && helper.m_RunCompletedDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // A count of 1 means this was the only sink of any event. For
                                // example, with one RunCompleted handler and one AfterLoad
                                // handler, removing the first sees a count of 2 and keeps the
                                // connection point. Removing the second then sees a count of 1,
                                // releases the connection point and nulls both fields.
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the ReporterDisplay delegate, so sinks made here answer only
        /// ReporterDisplay calls.
        /// </summary>
        public event _IEngineEvents_ReporterDisplayEventHandler ReporterDisplay {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // There is one Advise per handler. With three ReporterDisplay handlers, the
                    // engine holds three sinks and each handler runs once per displayed text.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_ReporterDisplayDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // Sinks made by other events leave this field null and are skipped, so
                            // only ReporterDisplay subscriptions can match.
                            if (helper.m_ReporterDisplayDelegate != null && helper.m_ReporterDisplayDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // The last-sink test counts sinks of all events together, not just
                                // ReporterDisplay ones.
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the ReporterClear delegate.
        /// </summary>
        public event _IEngineEvents_ReporterClearEventHandler ReporterClear {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // Each cookie is unique to its sink, and that sink's remove later depends on
                    // it.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_ReporterClearDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // If the same delegate was also added to another event, that other
                            // subscription keeps its own sink and is not touched here.
                            if (helper.m_ReporterClearDelegate != null && helper.m_ReporterClearDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the OnRunError delegate. The handler later receives the engine's
        /// status value through the sink.
        /// </summary>
        public event _IEngineEvents_OnRunErrorEventHandler OnRunError {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // If Advise throws here, the exception reaches the caller and no sink is kept
                    // for this handler.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_OnRunErrorDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // Only the first equal OnRunError delegate is detached on each call.
                            if (helper.m_OnRunErrorDelegate != null && helper.m_OnRunErrorDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the RunStop delegate.
        /// </summary>
        public event _IEngineEvents_RunStopEventHandler RunStop {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // Advise runs under the lock, so cookies and list entries are added in the
                    // same order as the adds.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_RunStopDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // Earlier sinks in the list may belong to other events. They are
                            // skipped by the null check, not removed.
                            if (helper.m_RunStopDelegate != null && helper.m_RunStopDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the UserProgramEvent delegate, whose handler receives the integer
        /// from the engine.
        /// </summary>
        public event _IEngineEvents_UserProgramEventEventHandler UserProgramEvent {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // Every handler of this event costs one more connection to the engine.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_UserProgramEventDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            if (helper.m_UserProgramEventDelegate != null && helper.m_UserProgramEventDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // After this release, m_ConnectionPoint is null again, and the
                                // next add of any event calls Init to find a fresh connection
                                // point.
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the BeforeLoad delegate.
        /// </summary>
        public event _IEngineEvents_BeforeLoadEventHandler BeforeLoad {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // A second BeforeLoad handler gets its own sink and cookie rather than sharing
                    // the first handler's.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_BeforeLoadDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // If the list is null because every handler was already removed, the
                            // outer check skips this loop entirely.
                            if (helper.m_BeforeLoadDelegate != null && helper.m_BeforeLoadDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the AfterLoad delegate, whose handler receives the loaded file
        /// name.
        /// </summary>
        public event _IEngineEvents_AfterLoadEventHandler AfterLoad {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    _IEngineEvents_SinkHelper helper;
                    if (m_ConnectionPoint == null) {
                        Init();
                    }
                    helper = new _IEngineEvents_SinkHelper();
                    // The sink is visible to the engine from this point, before its delegate is
                    // set below.
                    m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_AfterLoadDelegate = value;
                    m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if (m_aEventSinkHelpers != null) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < cnt; i++) {
                            _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // A handler never added to AfterLoad finds no match, and the loop ends
                            // without changing anything.
                            if (helper.m_AfterLoadDelegate != null && helper.m_AfterLoadDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (cnt == 1) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// The cast runs a COM interface query, so an object without the container interface fails
        /// here rather than at the first subscription. Nothing is advised until a handler is added.
        /// </summary>
        public _IEngineEvents_EventProvider(object container) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>
        /// Detaches every listed sink by its cookie and releases the connection point. It also runs
        /// on the finalizer thread, so no exception leaves it; both fields end null either way.
        /// </summary>
        ~_IEngineEvents_EventProvider() {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint != null) {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++) {
                        _IEngineEvents_SinkHelper helper = (_IEngineEvents_SinkHelper)m_aEventSinkHelpers[i];
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                }
            }
            catch (System.Exception) {
            }
            finally {
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Finds the nonpublic instance method named Finalize by reflection and invokes it.
        /// Finalization is then suppressed so the garbage collector does not run it again for this
        /// object.
        /// </summary>
        public void Dispose() {
            GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}
