/*
 * Receives the COM event calls for one subscription and passes each one to the matching delegate
 * field if it is set. The event provider creates one instance per add, fills exactly one delegate
 * field plus m_dwCookie, and later uses the cookie to unadvise it. The other callbacks on that
 * instance find null and return without doing anything.
 */
using System.Runtime.InteropServices;

namespace POWERMICCTRLLib
{
    /// <summary>
    /// With no class interface generated, COM sees only the implemented event interface. FHidden
    /// marks the type as hidden in type library listings.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IPowerMicIIEvents_SinkHelper : _IPowerMicIIEvents
    {
        /// <summary>
        /// Holds the cookie returned by Advise. The provider writes it and reads it back for
        /// Unadvise; it is zero until the sink is advised.
        /// </summary>
        public int m_dwCookie;

        public _IPowerMicIIEvents_ConnectedEventHandler m_ConnectedDelegate;

        public _IPowerMicIIEvents_RemovedEventHandler m_RemovedDelegate;

        public _IPowerMicIIEvents_ButtonPressEventHandler m_ButtonPressDelegate;

        public _IPowerMicIIEvents_ButtonReleaseEventHandler m_ButtonReleaseDelegate;

        public _IPowerMicIIEvents_ScanStartedEventHandler m_ScanStartedDelegate;

        public _IPowerMicIIEvents_ScanFinishedEventHandler m_ScanFinishedDelegate;

        public void Connected()
        {
            // Copying the field to a local means a change to null between the check and the call
            // cannot lead to invoking null.
            _IPowerMicIIEvents_ConnectedEventHandler connectedDelegate = m_ConnectedDelegate;
            if (connectedDelegate != null)
            {
                connectedDelegate();
            }
        }

        public void Removed()
        {
            _IPowerMicIIEvents_RemovedEventHandler removedDelegate = m_RemovedDelegate;
            if (removedDelegate != null)
            {
                removedDelegate();
            }
        }

        public void ButtonPress([In] PMII_MICBUTTONS button)
        {
            _IPowerMicIIEvents_ButtonPressEventHandler buttonPressDelegate = m_ButtonPressDelegate;
            if (buttonPressDelegate != null)
            {
                buttonPressDelegate(button);
            }
        }

        public void ButtonRelease([In] PMII_MICBUTTONS button)
        {
            _IPowerMicIIEvents_ButtonReleaseEventHandler buttonReleaseDelegate = m_ButtonReleaseDelegate;
            if (buttonReleaseDelegate != null)
            {
                buttonReleaseDelegate(button);
            }
        }

        public void ScanStarted()
        {
            _IPowerMicIIEvents_ScanStartedEventHandler scanStartedDelegate = m_ScanStartedDelegate;
            if (scanStartedDelegate != null)
            {
                scanStartedDelegate();
            }
        }

        public void ScanFinished([In][MarshalAs(UnmanagedType.BStr)] string data, [In] int result)
        {
            _IPowerMicIIEvents_ScanFinishedEventHandler scanFinishedDelegate = m_ScanFinishedDelegate;
            if (scanFinishedDelegate != null)
            {
                // The BStr argument arrives as a .NET string. The data string and the result are
                // passed on unchanged.
                scanFinishedDelegate(data, result);
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly, such as the event provider, creates sinks.
        /// Every field starts at its default.
        /// </summary>
        internal _IPowerMicIIEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_ConnectedDelegate = null;
            m_RemovedDelegate = null;
            m_ButtonPressDelegate = null;
            m_ButtonReleaseDelegate = null;
            m_ScanStartedDelegate = null;
            m_ScanFinishedDelegate = null;
        }
    }
}
