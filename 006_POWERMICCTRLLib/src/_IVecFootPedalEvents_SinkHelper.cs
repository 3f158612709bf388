/*
 * Receives foot-pedal COM event calls for one subscription and passes each one to its delegate
 * field when that field is set. The pedal event provider fills exactly one delegate and m_dwCookie
 * per instance, so the other callbacks on that instance do nothing.
 */
using System.Runtime.InteropServices;

namespace POWERMICCTRLLib
{
    /// <summary>
    /// COM sees only the implemented event interface, and the type is marked hidden in type library
    /// listings.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IVecFootPedalEvents_SinkHelper : _IVecFootPedalEvents
    {
        /// <summary>
        /// The Advise cookie, assigned by the provider after advising and used by it for Unadvise.
        /// </summary>
        public int m_dwCookie;

        public _IVecFootPedalEvents_ConnectedEventHandler m_ConnectedDelegate;

        public _IVecFootPedalEvents_RemovedEventHandler m_RemovedDelegate;

        public _IVecFootPedalEvents_PedalPressEventHandler m_PedalPressDelegate;

        public _IVecFootPedalEvents_PedalReleaseEventHandler m_PedalReleaseDelegate;

        public void Connected()
        {
            // The local copy makes sure the delegate that was checked for null is the same one
            // that is invoked.
            _IVecFootPedalEvents_ConnectedEventHandler connectedDelegate = m_ConnectedDelegate;
            if (connectedDelegate != null)
            {
                connectedDelegate();
            }
        }

        public void Removed()
        {
            _IVecFootPedalEvents_RemovedEventHandler removedDelegate = m_RemovedDelegate;
            if (removedDelegate != null)
            {
                removedDelegate();
            }
        }

        /// <summary>
        /// The VECPEDAL value from the COM call is passed to the handler unchanged.
        /// </summary>
        public void PedalPress([In] VECPEDAL pedal)
        {
            _IVecFootPedalEvents_PedalPressEventHandler pedalPressDelegate = m_PedalPressDelegate;
            if (pedalPressDelegate != null)
            {
                pedalPressDelegate(pedal);
            }
        }

        public void PedalRelease([In] VECPEDAL pedal)
        {
            _IVecFootPedalEvents_PedalReleaseEventHandler pedalReleaseDelegate = m_PedalReleaseDelegate;
            if (pedalReleaseDelegate != null)
            {
                pedalReleaseDelegate(pedal);
            }
        }

        /// <summary>
        /// Internal construction limits sink creation to this assembly. Every field starts cleared.
        /// </summary>
        internal _IVecFootPedalEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_ConnectedDelegate = null;
            m_RemovedDelegate = null;
            m_PedalPressDelegate = null;
            m_PedalReleaseDelegate = null;
        }
    }
}
