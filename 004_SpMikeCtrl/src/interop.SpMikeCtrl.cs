/*
 * Receives callbacks through the _DSpeechMikeControlEvents interface and forwards each one to the
 * delegate field of the same event name, so every interface method maps to exactly one field. A
 * callback whose field is null is dropped without error. The constructor is internal, so only code
 * in this assembly can create a helper, and it starts with every delegate null and the cookie at
 * zero. Whoever holds the instance must assign the public fields before callbacks arrive, or those
 * events are lost.
 */
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]

#pragma warning disable 1591

namespace SpMikeCtrl
{
    
    /// <summary>
    /// FHidden marks the type as hidden in type library browsers, and ClassInterfaceType.None stops
    /// a class interface from being generated, so COM clients see the helper only through the
    /// interfaces it implements.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _DSpeechMikeControlEvents_SinkHelper : _DSpeechMikeControlEvents
    {
        
        /// <summary>
        /// Each delegate field is public so the owning code can assign, combine or remove handlers
        /// directly; a multicast delegate here runs all its handlers in order when the callback
        /// fires.
        /// </summary>
        public _DSpeechMikeControlEvents_SPMEventDeviceConnectedEventHandler m_SPMEventDeviceConnectedDelegate;

        public _DSpeechMikeControlEvents_SPMEventDeviceDisconnectedEventHandler m_SPMEventDeviceDisconnectedDelegate;

        public _DSpeechMikeControlEvents_SPMEventButtonEventHandler m_SPMEventButtonDelegate;

        public _DSpeechMikeControlEvents_SPMEventBarcodeEventHandler m_SPMEventBarcodeDelegate;

        public _DSpeechMikeControlEvents_SPMEventBatteryStatusChangedEventHandler m_SPMEventBatteryStatusChangedDelegate;

        public _DSpeechMikeControlEvents_SPMEventUSBGapDetectedEventHandler m_SPMEventUSBGapDetectedDelegate;

        public _DSpeechMikeControlEvents_SPMEventWirelessStatusChangedEventHandler m_SPMEventWirelessStatusChangedDelegate;

        public _DSpeechMikeControlEvents_SPMEventDockStatusChangedEventHandler m_SPMEventDockStatusChangedDelegate;

        public _DSpeechMikeControlEvents_SPMEventFirmwareUpgradeProgressEventHandler m_SPMEventFirmwareUpgradeProgressDelegate;

        public _DSpeechMikeControlEvents_SPMEventFirmwareTransferErrorEventHandler m_SPMEventFirmwareTransferErrorDelegate;

        public _DSpeechMikeControlEvents_SPMEventUSBGapEventHandler m_SPMEventUSBGapDelegate;

        public _DSpeechMikeControlEvents_SPMEventMotionControlEventHandler m_SPMEventMotionControlDelegate;

        public _DSpeechMikeControlEvents_SPMEventRemoteControlStatusChangedEventHandler m_SPMEventRemoteControlStatusChangedDelegate;

        /// <summary>
        /// Starts at zero in the constructor and is otherwise left for the owning code to set and
        /// read.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Every forwarding method follows this shape: check the field for null, then pass the
        /// arguments through unchanged. For example, a call with a = 3 runs the handler with 3,
        /// while with no handler the call returns with no effect.
        /// </summary>
        public void SPMEventDeviceConnected(int a)
        {
            if ((this.m_SPMEventDeviceConnectedDelegate != null))
            {
                this.m_SPMEventDeviceConnectedDelegate(a);
                return;
            }
        }
        
        public void SPMEventDeviceDisconnected(int a)
        {
            if ((this.m_SPMEventDeviceDisconnectedDelegate != null))
            {
                this.m_SPMEventDeviceDisconnectedDelegate(a);
                return;
            }
        }
        
        /// <summary>
        /// The spmControlDeviceEvent value is handed to the handler as received, with no filtering
        /// or mapping of button codes.
        /// </summary>
        public void SPMEventButton(int a, spmControlDeviceEvent b)
        {
            if ((this.m_SPMEventButtonDelegate != null))
            {
                this.m_SPMEventButtonDelegate(a, b);
                return;
            }
        }
        
        /// <summary>
        /// The barcode string is passed to the handler by reference, so a handler that assigns a
        /// new string changes b. Because b is itself a ref parameter, the change reaches this
        /// method's caller too.
        /// </summary>
        public void SPMEventBarcode(int a, ref string b)
        {
            if ((this.m_SPMEventBarcodeDelegate != null))
            {
                this.m_SPMEventBarcodeDelegate(a, ref b);
                return;
            }
        }
        
        public void SPMEventBatteryStatusChanged(int a, spmBatteryStatus b)
        {
            if ((this.m_SPMEventBatteryStatusChangedDelegate != null))
            {
                this.m_SPMEventBatteryStatusChangedDelegate(a, b);
                return;
            }
        }
        
        public void SPMEventUSBGapDetected(int a)
        {
            if ((this.m_SPMEventUSBGapDetectedDelegate != null))
            {
                this.m_SPMEventUSBGapDetectedDelegate(a);
                return;
            }
        }
        
        public void SPMEventWirelessStatusChanged(int a, spmWirelessStatus b)
        {
            if ((this.m_SPMEventWirelessStatusChangedDelegate != null))
            {
                this.m_SPMEventWirelessStatusChangedDelegate(a, b);
                return;
            }
        }
        
        public void SPMEventDockStatusChanged(int a, spmDockStatus b)
        {
            if ((this.m_SPMEventDockStatusChangedDelegate != null))
            {
                this.m_SPMEventDockStatusChangedDelegate(a, b);
                return;
            }
        }
        
        /// <summary>
        /// Both integers are forwarded raw; this method does no range check or scaling of the
        /// progress value.
        /// </summary>
        public void SPMEventFirmwareUpgradeProgress(int a, int b)
        {
            if ((this.m_SPMEventFirmwareUpgradeProgressDelegate != null))
            {
                this.m_SPMEventFirmwareUpgradeProgressDelegate(a, b);
                return;
            }
        }
        
        public void SPMEventFirmwareTransferError(int a, spmFirmwareTransferError b)
        {
            if ((this.m_SPMEventFirmwareTransferErrorDelegate != null))
            {
                this.m_SPMEventFirmwareTransferErrorDelegate(a, b);
                return;
            }
        }
        
        public void SPMEventUSBGap(int a, int b)
        {
            if ((this.m_SPMEventUSBGapDelegate != null))
            {
                this.m_SPMEventUSBGapDelegate(a, b);
                return;
            }
        }
        
        public void SPMEventMotionControl(int a, spmMotionControlEvent b)
        {
            if ((this.m_SPMEventMotionControlDelegate != null))
            {
                this.m_SPMEventMotionControlDelegate(a, b);
                return;
            }
        }
        
        public void SPMEventRemoteControlStatusChanged(int a, spmRemoteControlStatus b)
        {
            if ((this.m_SPMEventRemoteControlStatusChangedDelegate != null))
            {
                this.m_SPMEventRemoteControlStatusChangedDelegate(a, b);
                return;
            }
        }
        
        /// <summary>
        /// Each delegate field is set to null here, which is also the field's default. As a result,
        /// a callback that arrives before the owner assigns a handler takes the null branch and is
        /// ignored.
        /// </summary>
        internal _DSpeechMikeControlEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_SPMEventDeviceConnectedDelegate = null;
            this.m_SPMEventDeviceDisconnectedDelegate = null;
            this.m_SPMEventButtonDelegate = null;
            this.m_SPMEventBarcodeDelegate = null;
            this.m_SPMEventBatteryStatusChangedDelegate = null;
            this.m_SPMEventUSBGapDetectedDelegate = null;
            this.m_SPMEventWirelessStatusChangedDelegate = null;
            this.m_SPMEventDockStatusChangedDelegate = null;
            this.m_SPMEventFirmwareUpgradeProgressDelegate = null;
            this.m_SPMEventFirmwareTransferErrorDelegate = null;
            this.m_SPMEventUSBGapDelegate = null;
            this.m_SPMEventMotionControlDelegate = null;
            this.m_SPMEventRemoteControlStatusChangedDelegate = null;
        }
    }
}

#pragma warning restore 1591
