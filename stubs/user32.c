/*
 * Stand-in for the two Windows calls of FindWindowError (user32.dll) over X11, for running
 * UART_Control under Mono. Built as libuser32.so and libUser32.so, since the program names both;
 * the two load as separate copies, so each call opens the display itself when it has none.
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define WM_CLOSE 0x0010

static Display *display;

/* A window may go away while the tree is walked; its errors are ignored, not fatal. */
static int ignore(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

static int open_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display != NULL;
}

static Window find(Window w, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int n, i;
    char *name = NULL;
    if (XFetchName(display, w, &name) && name) {
        if (strcmp(name, title) == 0)
            found = w;
        XFree(name);
    }
    if (found || !XQueryTree(display, w, &root, &parent, &children, &n))
        return found;
    for (i = 0; i < n && !found; i++)
        found = find(children[i], title);
    if (children)
        XFree(children);
    return found;
}

intptr_t FindWindow(const char *class_name, const char *title)
{
    int (*old)(Display *, XErrorEvent *);
    Window found;
    (void)class_name;
    if (!title || !open_display())
        return 0;
    old = XSetErrorHandler(ignore);
    found = find(DefaultRootWindow(display), title);
    XSetErrorHandler(old);
    return (intptr_t)found;
}

int SendMessage(intptr_t hwnd, int msg, intptr_t wparam, const char *lparam)
{
    int (*old)(Display *, XErrorEvent *);
    XEvent ev;
    (void)wparam; (void)lparam;
    if (msg != WM_CLOSE || !hwnd || !open_display())
        return 0;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = (Window)hwnd;
    ev.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    ev.xclient.data.l[1] = CurrentTime;
    old = XSetErrorHandler(ignore);
    XSendEvent(display, (Window)hwnd, False, NoEventMask, &ev);
    XSync(display, False);
    XSetErrorHandler(old);
    return 0;
}
