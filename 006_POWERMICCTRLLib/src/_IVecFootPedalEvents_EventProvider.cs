/*
 * Connects .NET delegates to the foot-pedal COM event source for four events: Connected, Removed,
 * PedalPress and PedalRelease. An add_ method finds the connection point through Init when none is
 * held, then advises a new _IVecFootPedalEvents_SinkHelper carrying only the given delegate and
 * records it with its cookie. A remove_ method unadvises the first recorded sink whose delegate
 * for that event equals the handler. When the last sink of any kind goes, the connection point is
 * released and the fields are nulled. Every operation runs under a lock on this object.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace POWERMICCTRLLib
{
    internal sealed partial class _IVecFootPedalEvents_EventProvider : _IVecFootPedalEvents_Event, IDisposable
    {
        /// <summary>
        /// Connection point in use, or null while nothing is advised. It is always null or non-null
        /// together with m_aEventSinkHelpers.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Kept for the provider's lifetime, so Init can run again after every release.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// One entry per successful add, in add order, each holding its cookie and a single
        /// delegate.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Fetches the connection point for the pedal event interface and starts an empty sink
        /// list. It runs only under the lock, when no connection point is held.
        /// </summary>
        private void Init()
        {
            IConnectionPoint ppCP = null;
            // The sixteen bytes form the interface ID passed to FindConnectionPoint.
            Guid riid = new Guid(new byte[16]
            {
                138, 141, 67, 130, 194, 244, 128, 69, 164, 241,
                143, 144, 132, 163, 183, 182
            });
            // An exception here leaves both fields unassigned, so the next add retries the lookup.
            m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
            m_ConnectionPoint = (IConnectionPoint)ppCP;
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Each call advises a separate sink. The same handler added twice runs twice per event and
        /// must be removed twice.
        /// </summary>
        public void add_Connected(_IVecFootPedalEvents_ConnectedEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                // Enter sets lockTaken only on success, and the finally block uses it to decide
                // whether to call Exit.
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IVecFootPedalEvents_SinkHelper sinkHelper = new _IVecFootPedalEvents_SinkHelper();
                int pdwCookie = 0;
                // The returned cookie is the only handle Unadvise accepts for this sink, so it is
                // stored on the sink before the sink is recorded.
                m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                sinkHelper.m_dwCookie = pdwCookie;
                sinkHelper.m_ConnectedDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes at most one matching Connected subscription. A handler that is absent, or null,
        /// leaves everything unchanged.
        /// </summary>
        public void remove_Connected(_IVecFootPedalEvents_ConnectedEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                // Nothing is advised yet, or everything has been released or disposed.
                if (m_aEventSinkHelpers == null)
                {
                    return;
                }
                // Captured before removal. The break right after RemoveAt stops the loop from
                // reading past the shortened list.
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; i++)
                {
                    _IVecFootPedalEvents_SinkHelper sinkHelper = (_IVecFootPedalEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (sinkHelper.m_ConnectedDelegate == null || !sinkHelper.m_ConnectedDelegate.Equals(handler))
                    {
                        continue;
                    }
                    // The entry is dropped from the list before its cookie is unadvised.
                    m_aEventSinkHelpers.RemoveAt(i);
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    // count is the size before removal, so count <= 1 means no sinks remain.
                    // Example: three sinks give counts 3, 2 and then 1 on successive removals, and
                    // only the third releases the connection.
                    if (count <= 1)
                    {
                        // Drops the wrapper's reference and clears both fields, so the next add
                        // calls Init again.
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                        m_ConnectionPoint = null;
                        m_aEventSinkHelpers = null;
                    }
                    break;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Uses the same lock, connect and advise sequence, filling only the Removed slot.
        /// </summary>
        public void add_Removed(_IVecFootPedalEvents_RemovedEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IVecFootPedalEvents_SinkHelper sinkHelper = new _IVecFootPedalEvents_SinkHelper();
                int pdwCookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                sinkHelper.m_dwCookie = pdwCookie;
                sinkHelper.m_RemovedDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Scans only the Removed slot. Sinks made for other events hold null there and are
        /// skipped.
        /// </summary>
        public void remove_Removed(_IVecFootPedalEvents_RemovedEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers == null)
                {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; i++)
                {
                    _IVecFootPedalEvents_SinkHelper sinkHelper = (_IVecFootPedalEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (sinkHelper.m_RemovedDelegate == null || !sinkHelper.m_RemovedDelegate.Equals(handler))
                    {
                        continue;
                    }
                    m_aEventSinkHelpers.RemoveAt(i);
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    // Based on the total number of sinks, so Connected, PedalPress or PedalRelease
                    // subscribers keep the connection open.
                    if (count <= 1)
                    {
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                        m_ConnectionPoint = null;
                        m_aEventSinkHelpers = null;
                    }
                    break;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// The handler later receives the VECPEDAL value passed with each pedal press.
        /// </summary>
        public void add_PedalPress(_IVecFootPedalEvents_PedalPressEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IVecFootPedalEvents_SinkHelper sinkHelper = new _IVecFootPedalEvents_SinkHelper();
                int pdwCookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                sinkHelper.m_dwCookie = pdwCookie;
                sinkHelper.m_PedalPressDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Removes the first sink whose PedalPress delegate equals the handler, then releases the
        /// connection if that sink was the last one.
        /// </summary>
        public void remove_PedalPress(_IVecFootPedalEvents_PedalPressEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers == null)
                {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; i++)
                {
                    _IVecFootPedalEvents_SinkHelper sinkHelper = (_IVecFootPedalEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (sinkHelper.m_PedalPressDelegate == null || !sinkHelper.m_PedalPressDelegate.Equals(handler))
                    {
                        continue;
                    }
                    m_aEventSinkHelpers.RemoveAt(i);
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    if (count <= 1)
                    {
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                        m_ConnectionPoint = null;
                        m_aEventSinkHelpers = null;
                    }
                    break;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Subscribes a pedal-release handler through its own sink and cookie.
        /// </summary>
        public void add_PedalRelease(_IVecFootPedalEvents_PedalReleaseEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IVecFootPedalEvents_SinkHelper sinkHelper = new _IVecFootPedalEvents_SinkHelper();
                int pdwCookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                sinkHelper.m_dwCookie = pdwCookie;
                sinkHelper.m_PedalReleaseDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Works like the other remove_ methods, matching on the PedalRelease slot.
        /// </summary>
        public void remove_PedalRelease(_IVecFootPedalEvents_PedalReleaseEventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_aEventSinkHelpers == null)
                {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; i++)
                {
                    _IVecFootPedalEvents_SinkHelper sinkHelper = (_IVecFootPedalEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (sinkHelper.m_PedalReleaseDelegate == null || !sinkHelper.m_PedalReleaseDelegate.Equals(handler))
                    {
                        continue;
                    }
                    m_aEventSinkHelpers.RemoveAt(i);
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    if (count <= 1)
                    {
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                        m_ConnectionPoint = null;
                        m_aEventSinkHelpers = null;
                    }
                    break;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Stores the container only, with no connection made until the first add. The cast throws
        /// InvalidCastException if the object lacks IConnectionPointContainer.
        /// </summary>
        public _IVecFootPedalEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        /// <summary>
        /// Unadvises every sink and releases the connection point; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            // Shares the lock with add and remove, so no subscription can change while sinks are
            // being unadvised.
            lock (this)
            {
                // Also skipped when no add ever happened or the last sink was already removed.
                if (m_ConnectionPoint != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IVecFootPedalEvents_SinkHelper sinkHelper = (_IVecFootPedalEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Each recorded sink is unadvised with its stored cookie before the
                        // connection point is released.
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            // Called outside the lock, on every call. It stops the runtime from running a
            // finalizer for this object.
            GC.SuppressFinalize(this);
        }
    }
}
