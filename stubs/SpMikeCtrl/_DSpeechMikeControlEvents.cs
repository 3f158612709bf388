// Stand-in for the SpeechMike control's event interface and its event types (type library
// SpMikeCtrl), which can't be had here: the shapes the event sink in 004_SpMikeCtrl implements and
// forwards. No device raises these events here.
namespace SpMikeCtrl
{
    /// <summary>
    /// Here this is a plain interface, while a type library import gives its event interface
    /// ComImport, Guid, InterfaceIsIDispatch and DispId attributes; without them nothing in this
    /// stub can bind it to a COM event source.
    /// </summary>
    public interface _DSpeechMikeControlEvents
    {
        void SPMEventDeviceConnected(int a);

        void SPMEventDeviceDisconnected(int a);

        void SPMEventButton(int a, spmControlDeviceEvent b);

        void SPMEventBarcode(int a, ref string b);

        void SPMEventBatteryStatusChanged(int a, spmBatteryStatus b);

        void SPMEventUSBGapDetected(int a);

        void SPMEventWirelessStatusChanged(int a, spmWirelessStatus b);

        void SPMEventDockStatusChanged(int a, spmDockStatus b);

        void SPMEventFirmwareUpgradeProgress(int a, int b);

        void SPMEventFirmwareTransferError(int a, spmFirmwareTransferError b);

        void SPMEventUSBGap(int a, int b);

        void SPMEventMotionControl(int a, spmMotionControlEvent b);

        void SPMEventRemoteControlStatusChanged(int a, spmRemoteControlStatus b);
    }

    public delegate void _DSpeechMikeControlEvents_SPMEventDeviceConnectedEventHandler(int a);

    public delegate void _DSpeechMikeControlEvents_SPMEventDeviceDisconnectedEventHandler(int a);

    public delegate void _DSpeechMikeControlEvents_SPMEventButtonEventHandler(int a, spmControlDeviceEvent b);

    public delegate void _DSpeechMikeControlEvents_SPMEventBarcodeEventHandler(int a, ref string b);

    public delegate void _DSpeechMikeControlEvents_SPMEventBatteryStatusChangedEventHandler(int a, spmBatteryStatus b);

    public delegate void _DSpeechMikeControlEvents_SPMEventUSBGapDetectedEventHandler(int a);

    public delegate void _DSpeechMikeControlEvents_SPMEventWirelessStatusChangedEventHandler(int a, spmWirelessStatus b);

    public delegate void _DSpeechMikeControlEvents_SPMEventDockStatusChangedEventHandler(int a, spmDockStatus b);

    public delegate void _DSpeechMikeControlEvents_SPMEventFirmwareUpgradeProgressEventHandler(int a, int b);

    public delegate void _DSpeechMikeControlEvents_SPMEventFirmwareTransferErrorEventHandler(int a, spmFirmwareTransferError b);

    public delegate void _DSpeechMikeControlEvents_SPMEventUSBGapEventHandler(int a, int b);

    public delegate void _DSpeechMikeControlEvents_SPMEventMotionControlEventHandler(int a, spmMotionControlEvent b);

    public delegate void _DSpeechMikeControlEvents_SPMEventRemoteControlStatusChangedEventHandler(int a, spmRemoteControlStatus b);

    // The event data enums: the sink only passes their values through, so no member is named.
    public enum spmControlDeviceEvent { }

    public enum spmBatteryStatus { }

    public enum spmWirelessStatus { }

    public enum spmDockStatus { }

    public enum spmFirmwareTransferError { }

    public enum spmMotionControlEvent { }

    public enum spmRemoteControlStatus { }
}
