/*
 * Wraps a COM library for USB input devices that have buttons, an LED, a scanner and pedals, so
 * that managed code can call the library and receive its events. The enums hold the numeric codes
 * the COM side sends and accepts. The imported interfaces and coclasses forward their extern
 * members to the COM object, which matches dispatch calls by DispId. The device manager's connect
 * and remove events reach .NET through the event provider near the end. The first handler added
 * finds the connection point, each handler is advised as its own sink with a cookie, and removing
 * the last handler or calling Dispose unadvises the sinks and releases the point. The tag-prefixed
 * enums repeat the earlier enums' values in decimal.
 */
namespace POWERMICCTRLLib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Implicit values run 0 to 3 in declaration order, the same numbers tagUSBDevicesType spells
    /// out; IUSBDevice.USBDeviceType reports one of them.
    /// </summary>
    public enum USBDevicesType : int
    {
        usbdevUnknown,
        usbdevPowerMic2,
        usbdevPowerMic2Scanner,
        usbdevVecPedal,
    }

    /// <summary>
    /// Red and green sit in separate bits of the second byte, so micLedGreenRed equals the two
    /// single-colour values ORed together: 0x0100 | 0x0200 = 0x0300.
    /// </summary>
    public enum MicLedStateType : int
    {
        micLedGreenRed = 0x0300,
        micLedGreen = 0x0200,
        micLedRed = 0x0100,
        micLedOff = 0x0000,
    }

    /// <summary>
    /// Released is 0 and pressed is 1, matching tagMicButtonStateType.
    /// </summary>
    public enum MicButtonStateType : int
    {
        micbtnReleased,
        micbtnPressed,
    }

    public enum ButtonFocus : int
    {
        buttonFocusDeactivate = 0,
        buttonFocusActivate = 1,
        buttonFocusLimitedActivate = 2,
    }

    /// <summary>
    /// The values are negative ints with the high bit set: 0x80040401 does not fit in a signed int,
    /// so unchecked reinterprets it as -2147220479. Members after pmErrorDeviceStartup count on
    /// from 0x80040402, so pmErrorNoOutputButtons is 0x80040403 and pmErrorNotSupported is
    /// 0x80040407, as the decimal values in tagPowerMicError confirm.
    /// </summary>
    public enum PowerMicError : int
    {
        pmErrorNoUSB = unchecked((int)0x80040401),
        pmErrorDeviceStartup = unchecked((int)0x80040402),
        pmErrorNoOutputButtons,
        pmErrorInvalidThreadContext,
        pmErrorIOTimeout,
        pmErrorNotAdvised,
        pmErrorNotSupported,
    }

    public enum SCAN_EVENTS : int
    {
        SCAN_STARTED = 1,
        SCAN_COMPLETE = 2,
    }

    /// <summary>
    /// Each of the fourteen buttons is a distinct single bit, from 0x1 to 0x2000.
    /// SetDefaultButtonHandling, GetDefaultButtonHandling and the button press and release events
    /// take one of these codes.
    /// </summary>
    public enum PMII_MICBUTTONS
    {
        BTN_TRANSCRIBE = 0x00000001,
        BTN_TABBACKWARD = 0x00000002,
        BTN_DICTATE = 0x00000004,
        BTN_TABFORWARD = 0x00000008,
        BTN_REWIND = 0x00000010,
        BTN_FASTFORWARD = 0x00000020,
        BTN_STOPPLAY = 0x00000040,
        BTN_CUSTOMLEFT = 0x00000080,
        BTN_ENTERSELECT = 0x00000100,
        BTN_CUSTOMRIGHT = 0x00000200,
        BTN_SCAN = 0x00000400,
        BTN_MOUSELEFT = 0x00000800,
        BTN_MOUSERIGHT = 0x00001000,
        BTN_TRIGGER = 0x00002000,
    }

    /// <summary>
    /// The four ids are consecutive, 0x8F00 to 0x8F03; tagPMII_WINMSGS lists the same numbers in
    /// decimal, for example 0x8F00 = 36608.
    /// </summary>
    public enum PMII_WINMSGS : int
    {
        WINMSG_POWERMICII_BUTTON = 0x8F00,
        WINMSG_POWERMICII_SCANNER = 0x8F01,
        WINMSG_POWERMICII_CONNECTED = 0x8F02,
        WINMSG_POWERMICII_DISCONNECTED = 0x8F03,
    }

    /// <summary>
    /// The pedal codes are single bits but are not declared in bit order: middle is 2 and right is
    /// 4. The pedal press and release events carry these codes.
    /// </summary>
    public enum VECPEDAL : int
    {
        PEDAL_LEFT = 0x00000001,
        PEDAL_RIGHT = 0x00000004,
        PEDAL_MIDDLE = 0x00000002,
    }

    /// <summary>
    /// Dispatch calls select a member by DispId, so these ids (6 and 7) must match the COM type
    /// library; the same method names use 21 and 22 on the microphone types.
    /// </summary>
    [ComImport, Guid("9EF6F4F7-FF24-45DA-88CB-7C9659903134"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IUSBDeviceMgr
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        bool ActivatePreferred();
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
        void SetPreferred([In] int bEnabled);
    }

    /// <summary>
    /// Creating this ComImport class activates the COM object registered under its Guid, and the
    /// runtime routes each extern InternalCall member to that object instead of a managed body.
    /// ComSourceInterfaces takes the event interface name as a list ended by two null characters.
    /// </summary>
    [ComImport, Guid("9EF6F4F7-FF24-45DA-88CB-7C9659903138"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("POWERMICCTRLLib._IPowerMicIIEvents\0\0")]
    public class PowerMic2ObjClass : IPowerMicII, PowerMic2Obj, _IPowerMicIIEvents_Event, IPowerMicIIEx
    {
        /// <summary>
        /// The connection state comes back as a ushort, not a bool; IVecFootPedal.IsConnected uses
        /// the same return type and DispId 10.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public virtual extern ushort IsConnected();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern void SetLedState([In, ComAliasName("POWERMICCTRLLib.MicLedStateType")] MicLedStateType state);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        public virtual extern void Scan();
        /// <summary>
        /// bEnabled is passed as an int, not a bool, and GetDefaultButtonHandling likewise returns
        /// the setting for one button code as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        public virtual extern void SetDefaultButtonHandling([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] PMII_MICBUTTONS btnCode, [In] int bEnabled);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(16)]
        public virtual extern int GetDefaultButtonHandling([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] PMII_MICBUTTONS btnCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(21)]
        public virtual extern void SetPreferred([In] int bEnabled);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(22)]
        public virtual extern bool ActivatePreferred();
        /// <summary>
        /// No DispId is given on this class member; IPowerMicIIEx declares the same method with
        /// DispId 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ExclusiveControl([In] int bSet);
        /// <summary>
        /// The 0x40 flag is TypeLibFuncFlags.FHidden, which hides the member from type-library
        /// browsers; the application name is marshalled as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc((short)0x40)]
        public virtual extern void InterceptEventsForApplication([MarshalAs(UnmanagedType.BStr)] string bstrAppName, [In] int bIntercept);
    }

    /// <summary>
    /// A hidden interface carrying the exclusive-control and interception calls, with its own
    /// DispIds 1 and 2.
    /// </summary>
    [ComImport, Guid("82438D8A-F4C2-4580-A4F1-8F9084A3B7B8"), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IPowerMicIIEx
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void ExclusiveControl([In] int bSet);
        [TypeLibFunc((short)0x40), DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void InterceptEventsForApplication([MarshalAs(UnmanagedType.BStr)] string bstrAppName, [In] int bIntercept);
    }

    /// <summary>
    /// These DispIds (10, 11, 12, 15, 16, 21, 22) equal those on the coclass members above; because
    /// dispatch calls resolve by number, changing one on only one side would send calls to the
    /// wrong member.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("82438D8A-F4C2-4580-A4F1-8F9084A3B7B5")]
    public interface IPowerMicII : IUSBDeviceAttr
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        ushort IsConnected();
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        void SetLedState([In, ComAliasName("POWERMICCTRLLib.MicLedStateType")] POWERMICCTRLLib.MicLedStateType state);
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
        void Scan();
        [DispId(15), MethodImpl(MethodImplOptions.InternalCall)]
        void SetDefaultButtonHandling([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] POWERMICCTRLLib.PMII_MICBUTTONS btnCode, [In] int bEnabled);
        [DispId(16), MethodImpl(MethodImplOptions.InternalCall)]
        int GetDefaultButtonHandling([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] POWERMICCTRLLib.PMII_MICBUTTONS btnCode);
        [DispId(21), MethodImpl(MethodImplOptions.InternalCall)]
        void SetPreferred([In] int bEnabled);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(22)]
        bool ActivatePreferred();
    }

    /// <summary>
    /// The pedal exposes only its connection state here; its input arrives through the
    /// _IVecFootPedalEvents callbacks.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("82438D8A-F4C2-4580-A4F1-8F9084A3B7B7")]
    public interface IVecFootPedal : IUSBDeviceAttr
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        ushort IsConnected();
    }

    /// <summary>
    /// Activated like the microphone coclass, with its events sourced from _IVecFootPedalEvents.
    /// </summary>
    [ComImport, Guid("9EF6F4F7-FF24-45DA-88CB-7C9659903137"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("POWERMICCTRLLib._IVecFootPedalEvents\0\0")]
    public class VecFootPedalClass : IVecFootPedal, VecFootPedal, _IVecFootPedalEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public virtual extern ushort IsConnected();
    }

    /// <summary>
    /// This Guid is the one Init passes to FindConnectionPoint, so the two must stay identical or
    /// event subscription stops working.
    /// </summary>
    [ComImport, Guid("9EF6F4F7-FF24-45DA-88CB-7C9659903132"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface _IUSBDeviceMgrEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void DeviceConnected([In, MarshalAs(UnmanagedType.Interface)] IUSBDevice pDevice);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void DeviceRemoved([In, MarshalAs(UnmanagedType.Interface)] IUSBDevice pDevice);
    }

    [ComVisible(false)]
    public delegate void _IVecFootPedalEvents_ConnectedEventHandler();

    /// <summary>
    /// The pedal's callbacks: connect, remove, and press or release, each of the last two carrying
    /// a VECPEDAL code.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("82438D8A-F4C2-4580-A4F1-8F9084A3B7B6")]
    public interface _IVecFootPedalEvents
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void Connected();
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void Removed();
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void PedalPress([In, ComAliasName("POWERMICCTRLLib.VECPEDAL")] POWERMICCTRLLib.VECPEDAL pedalcode);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void PedalRelease([In, ComAliasName("POWERMICCTRLLib.VECPEDAL")] POWERMICCTRLLib.VECPEDAL pedalcode);
    }

    [ComVisible(false)]
    public delegate void _IVecFootPedalEvents_RemovedEventHandler();

    [ComVisible(false)]
    public delegate void _IVecFootPedalEvents_PedalPressEventHandler([In, ComAliasName("POWERMICCTRLLib.VECPEDAL")] POWERMICCTRLLib.VECPEDAL pedalcode);

    [ComVisible(false)]
    public delegate void _IVecFootPedalEvents_PedalReleaseEventHandler([In, ComAliasName("POWERMICCTRLLib.VECPEDAL")] POWERMICCTRLLib.VECPEDAL pedalcode);

    /// <summary>
    /// This is the only coclass here marked FCanCreate. Its connect and remove events are bridged
    /// to .NET by _IUSBDeviceMgrEvents_EventProvider.
    /// </summary>
    [ComImport, ComSourceInterfaces("POWERMICCTRLLib._IUSBDeviceMgrEvents\0\0"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("9EF6F4F7-FF24-45DA-88CB-7C9659903136")]
    public class USBDeviceMgrClass : IUSBDeviceMgr, USBDeviceMgr, _IUSBDeviceMgrEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern bool ActivatePreferred();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern void SetPreferred([In] int bEnabled);
    }

    [ComVisible(false)]
    public delegate void _IPowerMicIIEvents_ConnectedEventHandler();

    /// <summary>
    /// pbstrData carries the scanned data as a BSTR, and pbSuccess reports the outcome as an int.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IPowerMicIIEvents_ScanFinishedEventHandler([In, MarshalAs(UnmanagedType.BStr)] string pbstrData, [In] int pbSuccess);

    [ComVisible(false)]
    public delegate void _IPowerMicIIEvents_ButtonPressEventHandler([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] POWERMICCTRLLib.PMII_MICBUTTONS btnCode);

    /// <summary>
    /// The microphone's callbacks: connect and remove, button press and release with a
    /// PMII_MICBUTTONS code, and a pair of scan-started and scan-finished notifications.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("82438D8A-F4C2-4580-A4F1-8F9084A3B7B4")]
    public interface _IPowerMicIIEvents
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void Connected();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void Removed();
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void ButtonPress([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] POWERMICCTRLLib.PMII_MICBUTTONS btnCode);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void ButtonRelease([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] POWERMICCTRLLib.PMII_MICBUTTONS btnCode);
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        void ScanStarted();
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        void ScanFinished([In, MarshalAs(UnmanagedType.BStr)] string pbstrData, [In] int pbSuccess);
    }

    [ComVisible(false)]
    public delegate void _IPowerMicIIEvents_ScanStartedEventHandler();

    [ComVisible(false)]
    public delegate void _IPowerMicIIEvents_ButtonReleaseEventHandler([In, ComAliasName("POWERMICCTRLLib.PMII_MICBUTTONS")] POWERMICCTRLLib.PMII_MICBUTTONS btnCode);

    [ComVisible(false)]
    public delegate void _IPowerMicIIEvents_RemovedEventHandler();

    [ComVisible(false)]
    public delegate void _IUSBDeviceMgrEvents_DeviceRemovedEventHandler([In, MarshalAs(UnmanagedType.Interface)] POWERMICCTRLLib.IUSBDevice pDevice);

    [ComVisible(false)]
    public delegate void _IUSBDeviceMgrEvents_DeviceConnectedEventHandler([In, MarshalAs(UnmanagedType.Interface)] POWERMICCTRLLib.IUSBDevice pDevice);

    internal sealed partial class _IUSBDeviceMgrEvents_EventProvider : _IUSBDeviceMgrEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor; Init queries it for the connection point whenever
        /// subscription starts from an empty state.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink per added handler, whichever event it serves. It is null until the first
        /// add and again after the last remove or Dispose, and remove treats null as "nothing
        /// subscribed".
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Created lazily; the add accessors treat null as the signal to call Init first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// The cast throws InvalidCastException when the source does not implement
        /// IConnectionPointContainer, so an unsuitable source fails here rather than at the first
        /// subscription.
        /// </summary>
        public _IUSBDeviceMgrEvents_EventProvider(object eventSource)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)eventSource;
        }

        /// <summary>
        /// Called only from the add accessors, under the lock, when no connection point is held; it
        /// also replaces the sink list with a new empty one.
        /// </summary>
        private void Init()
        {
            IConnectionPoint connectionPoint = null;
            Guid eventsInterfaceId = new Guid("9EF6F4F7-FF24-45DA-88CB-7C9659903132");
            // Looks up the point for the device-manager event interface; a failure here leaves the
            // add accessor before any sink is created or advised.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsInterfaceId, out connectionPoint);
            m_ConnectionPoint = connectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        public event _IUSBDeviceMgrEvents_DeviceConnectedEventHandler DeviceConnected
        {
            add
            {
                // Locking the provider itself serialises add, remove and Dispose across both
                // events, which share one list and one connection point.
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    // Each handler gets its own sink, so two handlers on the same event mean two
                    // advised connections, and the source calls each sink separately.
                    _IUSBDeviceMgrEvents_SinkHelper sinkHelper = new _IUSBDeviceMgrEvents_SinkHelper();
                    int cookie = 0;
                    // Advise hands the sink to the COM source and returns a cookie. The cookie is
                    // stored on the sink because Unadvise needs it later, in remove and in
                    // Dispose.
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_DeviceConnectedDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // Null means nothing was ever added or the last sink was already torn down, so
                    // there is nothing to unadvise.
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    // The count is read before any removal; it can bound the loop only because the
                    // loop breaks right after the single RemoveAt.
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IUSBDeviceMgrEvents_SinkHelper sinkHelper = (_IUSBDeviceMgrEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Only sinks whose connected-delegate matches the handler are candidates.
                        // Delegate equality compares target and method, so a handler added twice
                        // needs two removes, each dropping the first match.
                        if (sinkHelper.m_DeviceConnectedDelegate != null && sinkHelper.m_DeviceConnectedDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count is the size before this removal, so count <= 1 means the list
                            // is now empty. For example, with one sink, count is 1 and none remain
                            // after RemoveAt. Releasing the point and nulling both fields makes
                            // the next add start over through Init.
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same lifecycle as DeviceConnected, but the sink stores the handler in its
        /// removed-delegate field and remove matches only that field. Removing a handler from the
        /// other event therefore does nothing.
        /// </summary>
        public event _IUSBDeviceMgrEvents_DeviceRemovedEventHandler DeviceRemoved
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _IUSBDeviceMgrEvents_SinkHelper sinkHelper = new _IUSBDeviceMgrEvents_SinkHelper();
                    int cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_DeviceRemovedDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IUSBDeviceMgrEvents_SinkHelper sinkHelper = (_IUSBDeviceMgrEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (sinkHelper.m_DeviceRemovedDelegate != null && sinkHelper.m_DeviceRemovedDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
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
                }
            }
        }

        /// <summary>
        /// Unadvises every sink with its cookie, whichever event it serves, and then releases the
        /// connection point; when nothing is subscribed, only GC.SuppressFinalize runs. The
        /// provider can still be subscribed afterwards, because add recreates the point through
        /// Init.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (m_ConnectionPoint != null)
                {
                    // Unlike remove, this keeps the sinks in the list while unadvising them and
                    // then drops the whole list at once, so the index stays valid throughout the
                    // loop.
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IUSBDeviceMgrEvents_SinkHelper sinkHelper = (_IUSBDeviceMgrEvents_SinkHelper)m_aEventSinkHelpers[index];
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Describes one attached device as handed to the device-manager events. All members are
    /// read-only, and their DispIds (1 to 5, 10, 11, 20) must match the COM side.
    /// </summary>
    [ComImport, Guid("9EF6F4F7-FF24-45DA-88CB-7C9659903133"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IUSBDevice : IUSBDeviceAttr
    {
        [DispId(1)]
        string ProductString { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2)]
        ushort VendorID { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }
        [DispId(3)]
        ushort VersionNumber { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }
        [DispId(4)]
        ushort ProductID { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }
        [DispId(5)]
        string Manufacturer { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Marshalled as an IDispatch pointer, so the device object arrives as a late-bound object.
        /// </summary>
        [DispId(10)]
        object USBDeviceObject { [MethodImpl(MethodImplOptions.InternalCall), DispId(10)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// Reports one of the USBDevicesType codes.
        /// </summary>
        [DispId(11), ComAliasName("POWERMICCTRLLib.USBDevicesType")]
        POWERMICCTRLLib.USBDevicesType USBDeviceType { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [return: ComAliasName("POWERMICCTRLLib.USBDevicesType")] get; }
        [DispId(20)]
        ulong DeviceID { [MethodImpl(MethodImplOptions.InternalCall), DispId(20)] get; }
    }

    /// <summary>
    /// Same values as SCAN_EVENTS; because it is a separate enum type, converting between the two
    /// needs a cast through int.
    /// </summary>
    public enum tagSCAN_EVENTS : int
    {
        SCAN_STARTED = 1,
        SCAN_COMPLETE = 2,
    }

    /// <summary>
    /// Decimal forms of PMII_WINMSGS: 36608 is 0x8F00, 36609 is 0x8F01, and so on up to 36611,
    /// which is 0x8F03.
    /// </summary>
    public enum tagPMII_WINMSGS : int
    {
        WINMSG_POWERMICII_SCANNER = 36609,
        WINMSG_POWERMICII_DISCONNECTED = 36611,
        WINMSG_POWERMICII_BUTTON = 36608,
        WINMSG_POWERMICII_CONNECTED = 36610,
    }

    /// <summary>
    /// Same bits as VECPEDAL: left 1, middle 2, right 4.
    /// </summary>
    public enum tagVECPEDAL : int
    {
        PEDAL_MIDDLE = 2,
        PEDAL_RIGHT = 4,
        PEDAL_LEFT = 1,
    }

    /// <summary>
    /// 256 is 0x0100, 512 is 0x0200 and 768 is 0x0300, the same LED values as MicLedStateType.
    /// </summary>
    public enum tagMicLedStateType : int
    {
        micLedOff = 0,
        micLedGreenRed = 768,
        micLedRed = 256,
        micLedGreen = 512,
    }

    public enum tagMicButtonStateType : int
    {
        micbtnReleased = 0,
        micbtnPressed = 1,
    }

    /// <summary>
    /// The same single-bit codes as PMII_MICBUTTONS in decimal; declaration order does not affect
    /// the values, and for example 8192 is 0x2000, the trigger bit.
    /// </summary>
    public enum tagPMII_MICBUTTONS : int
    {
        BTN_TABFORWARD = 8,
        BTN_DICTATE = 4,
        BTN_TABBACKWARD = 2,
        BTN_TRANSCRIBE = 1,
        BTN_TRIGGER = 8192,
        BTN_MOUSERIGHT = 4096,
        BTN_MOUSELEFT = 2048,
        BTN_SCAN = 1024,
        BTN_CUSTOMRIGHT = 512,
        BTN_ENTERSELECT = 256,
        BTN_CUSTOMLEFT = 128,
        BTN_STOPPLAY = 64,
        BTN_FASTFORWARD = 32,
        BTN_REWIND = 16,
    }

    /// <summary>
    /// Decimal forms of the unchecked codes: for example -2147220479 + 4294967296 = 2147746817 =
    /// 0x80040401, which is pmErrorNoUSB.
    /// </summary>
    public enum tagPowerMicError : int
    {
        pmErrorInvalidThreadContext = -2147220476,
        pmErrorNoOutputButtons = -2147220477,
        pmErrorNotAdvised = -2147220474,
        pmErrorIOTimeout = -2147220475,
        pmErrorNoUSB = -2147220479,
        pmErrorDeviceStartup = -2147220478,
        pmErrorNotSupported = -2147220473,
    }

    public enum tagButtonFocus : int
    {
        buttonFocusActivate = 1,
        buttonFocusLimitedActivate = 2,
        buttonFocusDeactivate = 0,
    }

    /// <summary>
    /// These explicit values equal the implicit 0 to 3 of USBDevicesType.
    /// </summary>
    public enum tagUSBDevicesType : int
    {
        usbdevPowerMic2 = 1,
        usbdevUnknown = 0,
        usbdevVecPedal = 3,
        usbdevPowerMic2Scanner = 2,
    }
}
