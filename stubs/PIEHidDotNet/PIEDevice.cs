// Stand-in for the PI Engineering PIEHidDotNet library (the foot pedal HID device), which can't be
// had here. No pedal is attached: EnumeratePIE finds no device, so the pages that look for a pedal
// run with their on-screen buttons only, and a device never has a report waiting.
namespace PIEHidDotNet
{
    public interface PIEDataHandler
    {
        void HandlePIEHidData(byte[] data, PIEDevice sourceDevice);
    }

    public interface PIEErrorHandler
    {
        void HandlePIEHidError(int error, PIEDevice sourceDevice);
    }

    public class PIEDevice
    {
        // Error code for "no data waiting".
        private const int NoData = 304;

        private PIEDataHandler dataHandler;

        private PIEErrorHandler errorHandler;

        public int HidUsagePage { get; set; }

        public int Pid { get; set; }

        public int ReadLength { get; set; }

        public static PIEDevice[] EnumeratePIE()
        {
            return new PIEDevice[0];
        }

        public int SetupInterface()
        {
            return 0;
        }

        public void CloseInterface()
        {
            dataHandler = null;
            errorHandler = null;
        }

        public void SetDataCallback(PIEDataHandler handler)
        {
            dataHandler = handler;
        }

        public void SetErrorCallback(PIEErrorHandler handler)
        {
            errorHandler = handler;
        }

        public int ReadData(ref byte[] data)
        {
            return NoData;
        }

        public int ReadLast(ref byte[] data)
        {
            return NoData;
        }

        public void ClearBuffer()
        {
        }
    }
}
