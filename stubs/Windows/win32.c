/* Stand-in for Windows' user32 and kernel32 under Mono on X11 (Windows is a host these machines
 * lack): the entry points that pRoof's DllImport lines call, doing their work on X11 and on plain
 * INI files. pRoof.dll.config maps user32 and kernel32 onto this library.
 * A message to a window goes as the ClientMessage that Mono's X11 driver takes for a posted one. */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <X11/extensions/Xfixes.h>
#include <X11/extensions/XInput2.h>
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define WH_KEYBOARD_LL 13
#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define WM_DRAWCLIPBOARD 0x308
#define WM_HOTKEY 0x312

typedef struct { int vkCode, scanCode, flags, time, dwExtraInfo; } KeyboardHookStruct;
typedef int (*HookProc)(int code, int wParam, KeyboardHookStruct *lParam);

struct hotkey { intptr_t hwnd; int id, modifiers, vk; KeyCode keycode; unsigned int mask; };

static Display *display;
static Window root;
static Atom post_atom;
static int xfixes_event_base, xi_opcode, x_error;
static XErrorHandler previous_handler;
static volatile intptr_t viewer;
static HookProc hook_proc;
static struct hotkey hotkeys[64];
static int hotkey_count;
/* Guards hotkeys and hook_proc between the caller's thread and the event thread; recursive, as a
 * hook procedure may unhook. */
static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static void post(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = hwnd;
    ev.xclient.message_type = post_atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = hwnd;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wParam;
    ev.xclient.data.l[3] = lParam;
    XSendEvent(display, hwnd, False, NoEventMask, &ev);
    XFlush(display);
}

/* The Windows virtual-key code of a key, 0 for keys not mapped here. */
static int virtual_key(KeySym k)
{
    if (k >= XK_a && k <= XK_z) return k - XK_a + 'A';
    if (k >= XK_0 && k <= XK_9) return k;
    if (k >= XK_F1 && k <= XK_F12) return k - XK_F1 + 0x70;
    if (k >= XK_Left && k <= XK_Down) return k - XK_Left + 0x25;
    switch (k) {
    case XK_Return: return 0x0D;
    case XK_Escape: return 0x1B;
    case XK_space: return 0x20;
    case XK_Tab: return 0x09;
    case XK_BackSpace: return 0x08;
    }
    return 0;
}

static void *read_events(void *unused)
{
    XEvent ev;
    int i;
    for (;;) {
        XNextEvent(display, &ev);
        pthread_mutex_lock(&lock);
        if (ev.type == KeyPress) {
            unsigned int mask = ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
            for (i = 0; i < hotkey_count; i++)
                if (hotkeys[i].keycode == ev.xkey.keycode && hotkeys[i].mask == mask)
                    post(hotkeys[i].hwnd, WM_HOTKEY, hotkeys[i].id, hotkeys[i].vk << 16 | hotkeys[i].modifiers);
        } else if (ev.type == xfixes_event_base + XFixesSelectionNotify) {
            if (viewer)
                post(viewer, WM_DRAWCLIPBOARD, 0, 0);
        } else if (ev.type == GenericEvent && ev.xcookie.extension == xi_opcode && XGetEventData(display, &ev.xcookie)) {
            XIRawEvent *raw = ev.xcookie.data;
            KeyboardHookStruct s = { 0 };
            s.vkCode = virtual_key(XkbKeycodeToKeysym(display, raw->detail, 0, 0));
            s.scanCode = raw->detail - 8;
            s.flags = ev.xcookie.evtype == XI_RawKeyRelease ? 0x80 : 0;
            s.time = raw->time;
            XFreeEventData(display, &ev.xcookie);
            if (hook_proc && s.vkCode)
                hook_proc(0, s.flags ? WM_KEYUP : WM_KEYDOWN, &s);
        }
        pthread_mutex_unlock(&lock);
    }
    return unused;
}

static void open_display(void)
{
    pthread_t thread;
    int error;
    XInitThreads();
    display = XOpenDisplay(NULL);
    if (!display)
        return;
    root = DefaultRootWindow(display);
    post_atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
    if (XFixesQueryExtension(display, &xfixes_event_base, &error))
        XFixesSelectSelectionInput(display, root, XInternAtom(display, "CLIPBOARD", False),
                                   XFixesSetSelectionOwnerNotifyMask);
    XFlush(display);
    pthread_create(&thread, NULL, read_events, NULL);
}

/* The display, opened with its event thread at first need; NULL without an X server. */
static Display *x(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, open_display);
    return display;
}

static int on_error(Display *d, XErrorEvent *e)
{
    if (d != display)
        return previous_handler ? previous_handler(d, e) : 0;
    x_error = e->error_code;
    return 0;
}

/* Grabs or ungrabs a key on the root window, whatever the state of Caps Lock and Num Lock; false
 * when another program holds it. */
static int grab(KeyCode keycode, unsigned int mask, int on)
{
    static const unsigned int locks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
    int i;
    XSync(display, False);
    x_error = 0;
    previous_handler = XSetErrorHandler(on_error);
    for (i = 0; i < 4; i++)
        if (on)
            XGrabKey(display, keycode, mask | locks[i], root, False, GrabModeAsync, GrabModeAsync);
        else
            XUngrabKey(display, keycode, mask | locks[i], root);
    XSync(display, False);
    XSetErrorHandler(previous_handler);
    return !x_error;
}

int SetClipboardViewer(int hWndNewViewer)
{
    intptr_t previous = viewer;
    x();
    viewer = hWndNewViewer;
    return previous;
}

int ChangeClipboardChain(intptr_t hWndRemove, intptr_t hWndNewNext)
{
    if (hWndRemove == viewer)
        viewer = hWndNewNext;
    return 1;
}

int SendMessage(intptr_t hwnd, int wMsg, intptr_t wParam, intptr_t lParam)
{
    if (hwnd && x())
        post(hwnd, wMsg, wParam, lParam);
    return 0;
}

int RegisterHotKey(intptr_t hWnd, int id, int fsModifiers, int vk)
{
    unsigned int mask = (fsModifiers & 1 ? Mod1Mask : 0) | (fsModifiers & 2 ? ControlMask : 0)
                      | (fsModifiers & 4 ? ShiftMask : 0) | (fsModifiers & 8 ? Mod4Mask : 0);
    KeyCode keycode;
    int i, ok = 0;
    if (!x() || !(keycode = XKeysymToKeycode(display, vk)))
        return 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < hotkey_count && !(hotkeys[i].keycode == keycode && hotkeys[i].mask == mask); i++)
        ;
    if (i == hotkey_count && i < 64 && grab(keycode, mask, 1)) {
        struct hotkey added = { hWnd, id, fsModifiers, vk, keycode, mask };
        hotkeys[hotkey_count++] = added;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int UnregisterHotKey(intptr_t hWnd, int id)
{
    int i, found = 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < hotkey_count && !found; i++)
        if (hotkeys[i].hwnd == hWnd && hotkeys[i].id == id) {
            grab(hotkeys[i].keycode, hotkeys[i].mask, 0);
            hotkeys[i] = hotkeys[--hotkey_count];
            found = 1;
        }
    pthread_mutex_unlock(&lock);
    return found;
}

void *LoadLibrary(const char *lpFileName)
{
    return (void *)1;
}

void *SetWindowsHookEx(int idHook, HookProc callback, void *hInstance, unsigned int threadId)
{
    unsigned char bits[XIMaskLen(XI_LASTEVENT)] = { 0 };
    XIEventMask mask = { XIAllMasterDevices, sizeof bits, bits };
    int event, error, major = 2, minor = 2;
    if (idHook != WH_KEYBOARD_LL || !x() || !XQueryExtension(display, "XInputExtension", &xi_opcode, &event, &error)
        || XIQueryVersion(display, &major, &minor) != Success)
        return NULL;
    XISetMask(bits, XI_RawKeyPress);
    XISetMask(bits, XI_RawKeyRelease);
    pthread_mutex_lock(&lock);
    hook_proc = callback;
    XISelectEvents(display, root, &mask, 1);
    XFlush(display);
    pthread_mutex_unlock(&lock);
    return (void *)callback;
}

int UnhookWindowsHookEx(void *hhk)
{
    unsigned char bits[XIMaskLen(XI_LASTEVENT)] = { 0 };
    XIEventMask mask = { XIAllMasterDevices, sizeof bits, bits };
    int hooked;
    pthread_mutex_lock(&lock);
    hooked = hook_proc && hhk == (void *)hook_proc;
    if (hooked) {
        hook_proc = NULL;
        XISelectEvents(display, root, &mask, 1);
        XFlush(display);
    }
    pthread_mutex_unlock(&lock);
    return hooked;
}

int CallNextHookEx(void *hhk, int nCode, int wParam, KeyboardHookStruct *lParam)
{
    return 0;
}

/* An INI file read whole: where key's value stands in section, and where a new key of that section
 * goes (after its last line), each NULL when missing. */
struct ini { char *text; size_t len; char *value, *value_end, *after; };

static char *skip_space(char *s, char *end)
{
    while (s < end && isspace((unsigned char)*s))
        s++;
    return s;
}

static char *trim_end(char *s, char *end)
{
    while (end > s && isspace((unsigned char)end[-1]))
        end--;
    return end;
}

static int same(char *s, char *end, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(end - s) == n && strncasecmp(s, name, n) == 0;
}

static void ini_find(struct ini *f, const char *path, const char *section, const char *key)
{
    FILE *file = fopen(path, "rb");
    char *line, *next, *s, *e, *mark;
    int in = 0;
    memset(f, 0, sizeof *f);
    if (file && fseek(file, 0, SEEK_END) == 0 && (long)(f->len = ftell(file)) > 0) {
        rewind(file);
        f->text = malloc(f->len + 1);
        f->len = fread(f->text, 1, f->len, file);
    } else {
        f->text = malloc(1);
        f->len = 0;
    }
    if (file)
        fclose(file);
    f->text[f->len] = 0;
    for (line = f->text; line < f->text + f->len; line = next) {
        next = memchr(line, '\n', f->text + f->len - line);
        next = next ? next + 1 : f->text + f->len;
        s = skip_space(line, next);
        e = trim_end(s, next);
        if (s == e)
            continue;
        if (*s == '[') {
            mark = memchr(s, ']', e - s);
            in = mark && same(skip_space(s + 1, mark), trim_end(s + 1, mark), section);
        } else if (!in) {
            continue;
        } else if ((mark = memchr(s, '=', e - s)) && !f->value && same(s, trim_end(s, mark), key)) {
            f->value = skip_space(mark + 1, e);
            f->value_end = e;
        }
        if (in)
            f->after = next;
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size,
                            const char *path)
{
    struct ini f;
    const char *from;
    size_t n;
    if (size <= 0)
        return 0;
    ini_find(&f, path, section, key);
    from = f.value ? f.value : def ? def : "";
    n = f.value ? (size_t)(f.value_end - f.value) : strlen(from);
    if (n > (size_t)size - 1)
        n = size - 1;
    memcpy(buffer, from, n);
    buffer[n] = 0;
    free(f.text);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    struct ini f;
    char *at, *cut;
    FILE *out;
    ini_find(&f, path, section, key);
    at = cut = f.after ? f.after : f.text + f.len;
    if (f.value) {
        at = f.value;
        cut = f.value_end;
    }
    out = fopen(path, "wb");
    if (out) {
        const char *nl = !f.value && at > f.text && at[-1] != '\n' ? "\n" : "";
        fwrite(f.text, 1, at - f.text, out);
        if (f.value)
            fputs(val, out);
        else if (f.after)
            fprintf(out, "%s%s=%s\n", nl, key, val);
        else
            fprintf(out, "%s[%s]\n%s=%s\n", nl, section, key, val);
        fwrite(cut, 1, f.text + f.len - cut, out);
        fclose(out);
    }
    free(f.text);
    return out != NULL;
}
