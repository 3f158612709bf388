// Stand-in for the Philips SpeechMike ActiveX control (PIA.SpMikeCtrl), which can't be had here.
// The program creates the control by its CLSID; with no SpeechMike software installed that
// creation fails, so the program runs without the device.
namespace PIA.SpMikeCtrl
{
    public interface SpeechMikeControl
    {
        void Initialize(bool bShowDialog);

        void Deinitialize();
    }
}
