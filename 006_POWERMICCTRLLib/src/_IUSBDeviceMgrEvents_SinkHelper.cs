/*
 * Passes DeviceConnected and DeviceRemoved calls from a COM source, each carrying the affected
 * IUSBDevice, to whichever of two delegates is set. A call with no delegate set does nothing.
 * m_dwCookie holds the Advise cookie for whatever code registers the sink.
 */
using System.Runtime.InteropServices;

namespace POWERMICCTRLLib
{
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IUSBDeviceMgrEvents_SinkHelper : _IUSBDeviceMgrEvents
    {
        public int m_dwCookie;

        public _IUSBDeviceMgrEvents_DeviceConnectedEventHandler m_DeviceConnectedDelegate;

        public _IUSBDeviceMgrEvents_DeviceRemovedEventHandler m_DeviceRemovedDelegate;

        public void DeviceConnected([In][MarshalAs(UnmanagedType.Interface)] IUSBDevice dev)
        {
            // Reading the field once keeps the null test and the call on the same delegate value.
            _IUSBDeviceMgrEvents_DeviceConnectedEventHandler deviceConnectedDelegate = m_DeviceConnectedDelegate;
            if (deviceConnectedDelegate != null)
            {
                deviceConnectedDelegate(dev);
            }
        }

        public void DeviceRemoved([In][MarshalAs(UnmanagedType.Interface)] IUSBDevice dev)
        {
            _IUSBDeviceMgrEvents_DeviceRemovedEventHandler deviceRemovedDelegate = m_DeviceRemovedDelegate;
            if (deviceRemovedDelegate != null)
            {
                deviceRemovedDelegate(dev);
            }
        }

        internal _IUSBDeviceMgrEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_DeviceConnectedDelegate = null;
            m_DeviceRemovedDelegate = null;
        }
    }
}
