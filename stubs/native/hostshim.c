/*
 * Stand-in for the Windows-only entry points that managed code P/Invokes from user32.dll and
 * kernel32.dll: HideCaret, FindWindow, SendMessage (IrisGUI), ToAscii, GetKeyboardState
 * (GUITools.GetAsciiCharacter, behind every numeric text box) and
 * QueryPerformanceCounter/QueryPerformanceFrequency (HiPerfTimer). Mono maps the two DLL names to
 * this library with the <dllmap> entries in VeltaDex.dll.config and the program's .exe.config.
 */
#include <stdint.h>
#include <time.h>

/* The caret is Mono's own; hiding it is not needed, so this only reports success. */
int HideCaret(void *hwnd)
{
    (void)hwnd;
    return 1;
}

/* No top-level window can be found by title from here: 0 is Win32's "not found". */
int FindWindow(const char *className, const char *windowName)
{
    (void)className;
    (void)windowName;
    return 0;
}

/* There is never a window handle to send to (FindWindow finds none). */
int SendMessage(int32_t hwnd, uint32_t msg, int32_t wParam, int32_t lParam)
{
    (void)hwnd; (void)msg; (void)wParam; (void)lParam;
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
