/*
 * Stand-in for the user32.dll calls that Mono lacks on Linux, for 008_PcmAnnotate (VascularForm).
 * Built by build.sh into bin/libuser32.so, mapped by a Mono dllmap in the program's .config and
 * copied beside the test assemblies by the test project.
 *
 * An X display here is a plain desktop screen: no slate/convertible hardware and no touch
 * gestures, so no gesture handle ever exists.
 */

#define SM_CONVERTIBLESLATEMODE 0x2003

/* For SM_CONVERTIBLESLATEMODE, 0 means slate mode and non-zero laptop/desktop mode.
   Metrics this machine does not have are 0, as on Windows. */
int GetSystemMetrics(int nIndex)
{
    switch (nIndex)
    {
    case SM_CONVERTIBLESLATEMODE:
        return 1;
    default:
        return 0;
    }
}

/* No WM_GESTURE is ever posted here, so any handle passed in is not a gesture handle: FALSE. */
int GetGestureInfo(void *hGestureInfo, void *pGestureInfo)
{
    return 0;
}

int CloseGestureInfoHandle(void *hGestureInfo)
{
    return 0;
}
