/* Stand-in for Windows' user32.dll, built as libuser32.so so that Mono loads it for MaskShot's
   [DllImport("user32.dll")]. It holds only the calls MaskShot makes. Key states come from the X
   server's real keyboard (XQueryKeymap); X has no IME window, so there is no foreground window to
   give OptionHelper and no message to send. */
#include <pthread.h>
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define VK_SHIFT 0x10

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

static int key_down(char keys[32], KeySym sym)
{
    KeyCode code = XKeysymToKeycode(display, sym);
    return code != 0 && (keys[code / 8] & (1 << (code % 8))) != 0;
}

/* Bit 0x8000 is set while the key is down, as on Windows. Handles Shift and the letter keys. */
short GetAsyncKeyState(int vKey)
{
    char keys[32];
    int down = 0;

    pthread_mutex_lock(&lock);
    if (display == NULL) display = XOpenDisplay(NULL);
    if (display != NULL) {
        XQueryKeymap(display, keys);
        if (vKey == VK_SHIFT)
            down = key_down(keys, XK_Shift_L) || key_down(keys, XK_Shift_R);
        else if (vKey >= 'A' && vKey <= 'Z')
            down = key_down(keys, XK_a + (vKey - 'A'));
    }
    pthread_mutex_unlock(&lock);
    return down ? (short)0x8000 : 0;
}

void *GetForegroundWindow(void)
{
    return NULL;
}

intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    return 0;
}
