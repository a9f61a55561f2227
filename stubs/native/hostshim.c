/*
 * Stand-in for the Windows-only entry points that managed code P/Invokes from user32.dll and
 * kernel32.dll: HideCaret, FindWindow, SendMessage (IrisGUI), ToAscii, GetKeyboardState
 * (GUITools.GetAsciiCharacter, behind every numeric text box) and
 * QueryPerformanceCounter/QueryPerformanceFrequency (HiPerfTimer). FindWindow and SendMessage work
 * on the X display the program runs on: a window is found by its WM_NAME and closed with the
 * WM_DELETE_WINDOW message. Mono maps the two DLL names to this library with the <dllmap> entries
 * in VeltaDex.dll.config and the program's .exe.config.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <X11/Xlib.h>

/* The caret is Mono's own; hiding it is not needed, so this only reports success. */
int HideCaret(void *hwnd)
{
    (void)hwnd;
    return 1;
}

/*
 * Each call opens a connection of its own (so any thread may call) and, while it is open, X errors
 * on it (a window gone in the meantime) are only noted, not fatal; errors on other connections,
 * such as Mono's own, go on to the handler that was there before. The lock keeps two calls from
 * swapping the process-wide error handler at once.
 */
static pthread_mutex_t xLock = PTHREAD_MUTEX_INITIALIZER;
static Display *xDisplay;
static int (*xPreviousHandler)(Display *, XErrorEvent *);
static int xFailed;

static int XErrorNoted(Display *display, XErrorEvent *error)
{
    if (display == xDisplay) {
        xFailed = 1;
        return 0;
    }
    return xPreviousHandler != NULL ? xPreviousHandler(display, error) : 0;
}

/* Opens the display with the lock held; NULL (lock released) when there is no display. */
static Display *XBegin(void)
{
    pthread_mutex_lock(&xLock);
    xDisplay = XOpenDisplay(NULL);
    if (xDisplay == NULL) {
        pthread_mutex_unlock(&xLock);
        return NULL;
    }
    xFailed = 0;
    xPreviousHandler = XSetErrorHandler(XErrorNoted);
    return xDisplay;
}

/* Waits for the requests' errors, puts the old error handler back, closes and unlocks. */
static void XEnd(void)
{
    XSync(xDisplay, False);
    XSetErrorHandler(xPreviousHandler);
    XCloseDisplay(xDisplay);
    xDisplay = NULL;
    pthread_mutex_unlock(&xLock);
}

/* The window below (or at) window whose WM_NAME is title, topmost first; 0 when there is none. */
static Window FindByName(Display *display, Window window, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    char *name = NULL;

    if (XFetchName(display, window, &name) && name != NULL) {
        if (strcmp(name, title) == 0)
            found = window;
        XFree(name);
    }
    if (found == 0 && XQueryTree(display, window, &root, &parent, &children, &count)) {
        for (i = count; i > 0 && found == 0; i--)
            found = FindByName(display, children[i - 1], title);
        if (children != NULL)
            XFree(children);
    }
    return found;
}

/*
 * The window on the X display whose title (WM_NAME) is windowName, whatever className says; 0 is
 * Win32's "not found" and is also the answer when there is no display.
 */
int FindWindow(const char *className, const char *windowName)
{
    Display *display;
    Window found = 0;
    int screen;
    (void)className;

    if (windowName == NULL || (display = XBegin()) == NULL)
        return 0;
    for (screen = 0; screen < ScreenCount(display) && found == 0; screen++)
        found = FindByName(display, RootWindow(display, screen), windowName);
    XEnd();
    return (int)found;
}

/*
 * WM_SYSCOMMAND with SC_CLOSE sends the window the WM_DELETE_WINDOW client message, which the
 * window's owner (Mono's WinForms) takes as a close. Other messages are not acted on. Returns 0.
 */
int SendMessage(int32_t hwnd, uint32_t msg, int32_t wParam, int32_t lParam)
{
    Display *display;
    XEvent event;
    (void)lParam;

    if (msg != 0x0112 /* WM_SYSCOMMAND */ || (wParam & 0xFFF0) != 0xF060 /* SC_CLOSE */ || hwnd == 0)
        return 0;
    if ((display = XBegin()) == NULL)
        return 0;
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)(uint32_t)hwnd;
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, event.xclient.window, False, NoEventMask, &event);
    XEnd();
    return 0;
}

/* No key is held down as far as this library knows: all 256 states are up. */
int GetKeyboardState(unsigned char *keyState)
{
    int i;
    for (i = 0; i < 256; i++)
        keyState[i] = 0;
    return 1;
}

/*
 * Turns a virtual-key code into the character a US keyboard gives without modifiers: digits and
 * keypad digits, letters (lower case), '.' and '-' from the main keys and the keypad, backspace.
 * Returns 1 with the character in chars[0], or 0 when the key gives no character.
 */
int ToAscii(int virtualKey, int scanCode, const unsigned char *keyState, unsigned char *chars, int flags)
{
    int c = 0;
    (void)scanCode; (void)keyState; (void)flags;

    if (virtualKey >= 0x30 && virtualKey <= 0x39)        /* 0-9 */
        c = virtualKey;
    else if (virtualKey >= 0x60 && virtualKey <= 0x69)   /* VK_NUMPAD0-9 */
        c = '0' + (virtualKey - 0x60);
    else if (virtualKey >= 0x41 && virtualKey <= 0x5A)   /* A-Z */
        c = 'a' + (virtualKey - 0x41);
    else if (virtualKey == 0xBE || virtualKey == 0x6E)   /* VK_OEM_PERIOD, VK_DECIMAL */
        c = '.';
    else if (virtualKey == 0xBD || virtualKey == 0x6D)   /* VK_OEM_MINUS, VK_SUBTRACT */
        c = '-';
    else if (virtualKey == 0x08)                         /* VK_BACK */
        c = '\b';

    if (c == 0)
        return 0;
    chars[0] = (unsigned char)c;
    return 1;
}

/* The monotonic clock in nanoseconds, so the frequency is 1e9 counts per second. */
int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
        return 0;
    *count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}
