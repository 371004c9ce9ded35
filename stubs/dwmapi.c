/* Stand-in for Windows' dwmapi.dll on Linux, where there is no desktop window manager.
   DwmGetWindowAttribute answers that the frame bounds are not available (a failing HRESULT),
   so that KyForm takes its own fallback, Form.Bounds. Built into libdwmapi.so beside the exe. */

#define E_NOTIMPL ((int)0x80004001)

int DwmGetWindowAttribute(void *hwnd, int attr, void *value, int size)
{
    (void)hwnd; (void)attr; (void)value; (void)size;
    return E_NOTIMPL;
}
