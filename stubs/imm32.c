/* Stand-in for Windows' imm32.dll, built as libimm32.so so that Mono loads it for MaskShot's
   [DllImport("imm32.dll")]. X has no IME status window, so there is none to return. */
void *ImmGetDefaultIMEWnd(void *hWnd)
{
    return 0;
}
