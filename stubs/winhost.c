/* A stand-in for the Windows host (KERNEL32, USER32, GDI32 and opengl32's wgl functions),
   DirectInput 8 and glpng, over X11, GLX and libpng; it holds only what the program calls.
   Every gl* call goes on to Mesa's libGL, which this library links. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <GL/glx.h>
#include <png.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef int (*WNDPROC)(void *hwnd, unsigned message, unsigned wParam, int lParam);
typedef struct { unsigned style; WNDPROC proc; int clsExtra, wndExtra; void *instance, *icon, *cursor, *brush; const char *menu, *name; } WNDCLASSA;
typedef struct { void *hwnd; unsigned message, wParam; int lParam; unsigned time; int x, y; } MSG;
typedef struct {
    unsigned short nSize, nVersion;
    unsigned dwFlags;
    unsigned char iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift;
    unsigned char cAlphaBits, cAlphaShift, accum[5], cDepthBits, cStencilBits;
} PIXELFORMATDESCRIPTOR;
typedef struct { unsigned Data1; unsigned short Data2, Data3; unsigned char Data4[8]; } GUID;
typedef struct { unsigned dwSize, dwObjSize, dwFlags, dwDataSize, dwNumObjs; void *rgodf; } DIDATAFORMAT;
typedef struct { unsigned Width, Height, Depth, Alpha; } pngInfo;

/* A window is also its own device context. */
typedef struct { Window window; XVisualInfo *visual; XFontStruct *font; int width, height; } Wnd;

enum { WM_SIZE = 5, WM_ACTIVATE = 6, WM_CLOSE = 16, WM_QUIT = 18, WM_KEYDOWN = 256, WM_KEYUP = 257 };

static Display *display;
static Atom deleteWindow;
static Wnd *window;
static char className[256];
static WNDPROC windowProc;
static int quitPosted, quitCode, wheel;

/* KERNEL32 */

unsigned GetTickCount(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (unsigned)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

void *GetModuleHandleA(const char *name)
{
    return name ? dlopen(name, RTLD_LAZY | RTLD_NOLOAD) : dlopen(NULL, RTLD_LAZY);
}

/* USER32 */

unsigned short RegisterClassA(const WNDCLASSA *windowClass)
{
    if (className[0] || !windowClass->proc)
        return 0;
    snprintf(className, sizeof className, "%s", windowClass->name);
    windowProc = windowClass->proc;
    return 0xC000;
}

int UnregisterClassA(const char *name, void *instance)
{
    if (!className[0] || strcmp(name, className))
        return 0;
    className[0] = 0;
    return 1;
}

static XVisualInfo *ChooseVisual(int doubleBuffer, int depthBits, int alphaBits, int stencilBits)
{
    int attributes[] = { GLX_RGBA, GLX_DEPTH_SIZE, depthBits, GLX_ALPHA_SIZE, alphaBits,
                         GLX_STENCIL_SIZE, stencilBits, doubleBuffer ? GLX_DOUBLEBUFFER : None, None };
    return glXChooseVisual(display, DefaultScreen(display), attributes);
}

void *CreateWindowExA(unsigned exStyle, const char *name, const char *title, unsigned style, int x, int y,
                      int width, int height, void *parent, void *menu, void *instance, void *param)
{
    if (!className[0] || strcmp(name, className) || (!display && !(display = XOpenDisplay(NULL))))
        return NULL;
    deleteWindow = XInternAtom(display, "WM_DELETE_WINDOW", False);
    Wnd *wnd = calloc(1, sizeof *wnd);
    wnd->width = width;
    wnd->height = height;
    wnd->visual = ChooseVisual(1, 16, 0, 0);
    if (!wnd->visual) {
        free(wnd);
        return NULL;
    }
    Window root = RootWindow(display, wnd->visual->screen);
    XSetWindowAttributes attributes;
    attributes.colormap = XCreateColormap(display, root, wnd->visual->visual, AllocNone);
    attributes.event_mask = KeyPressMask | KeyReleaseMask | ButtonPressMask | StructureNotifyMask;
    wnd->window = XCreateWindow(display, root, 0, 0, width, height, 0, wnd->visual->depth, InputOutput,
                                wnd->visual->visual, CWColormap | CWEventMask, &attributes);
    XStoreName(display, wnd->window, title);
    XSetWMProtocols(display, wnd->window, &deleteWindow, 1);
    return window = wnd;
}

static Bool IsMapNotify(Display *connection, XEvent *event, XPointer wnd)
{
    return event->type == MapNotify && event->xmap.window == ((Wnd *)wnd)->window;
}

/* Showing a hidden window activates it: WM_ACTIVATE is sent once the window is mapped. */
int ShowWindow(Wnd *wnd, int command)
{
    XWindowAttributes attributes;
    XEvent event;
    XGetWindowAttributes(display, wnd->window, &attributes);
    if (attributes.map_state == IsUnmapped) {
        XMapRaised(display, wnd->window);
        XIfEvent(display, &event, IsMapNotify, (XPointer)wnd);
        windowProc(wnd, WM_ACTIVATE, 1, 0);
    }
    return attributes.map_state != IsUnmapped;
}

int DestroyWindow(Wnd *wnd)
{
    XDestroyWindow(display, wnd->window);
    XFree(wnd->visual);
    XFlush(display);
    if (window == wnd)
        window = NULL;
    free(wnd);
    return 1;
}

Wnd *GetDC(Wnd *wnd)
{
    return wnd;
}

int ReleaseDC(Wnd *wnd, Wnd *dc)
{
    return wnd == dc;
}

static unsigned VirtualKey(KeySym key)
{
    if (key >= XK_a && key <= XK_z)
        return key - XK_a + 'A';
    if ((key >= XK_0 && key <= XK_9) || key == XK_space)
        return key;
    if (key >= XK_F1 && key <= XK_F12)
        return key - XK_F1 + 0x70;
    switch (key) {
    case XK_BackSpace: return 0x08;
    case XK_Tab: return 0x09;
    case XK_Return: return 0x0D;
    case XK_Shift_L: case XK_Shift_R: return 0x10;
    case XK_Control_L: case XK_Control_R: return 0x11;
    case XK_Escape: return 0x1B;
    case XK_Left: return 0x25;
    case XK_Up: return 0x26;
    case XK_Right: return 0x27;
    case XK_Down: return 0x28;
    }
    return 0;
}

static int Message(MSG *msg, void *hwnd, unsigned message, unsigned wParam, int lParam)
{
    msg->hwnd = hwnd;
    msg->message = message;
    msg->wParam = wParam;
    msg->lParam = lParam;
    msg->time = GetTickCount();
    msg->x = msg->y = 0;
    return 1;
}

/* Turns the window's X events into window messages; the wheel is counted for the mouse device. */
int PeekMessageA(MSG *msg, void *hwnd, unsigned first, unsigned last, unsigned remove)
{
    XEvent event;
    if (quitPosted) {
        quitPosted = 0;
        return Message(msg, NULL, WM_QUIT, quitCode, 0);
    }
    while (window && XPending(display)) {
        XNextEvent(display, &event);
        if (event.xany.window != window->window)
            continue;
        switch (event.type) {
        case KeyPress:
        case KeyRelease:
            if (VirtualKey(XLookupKeysym(&event.xkey, 0)))
                return Message(msg, window, event.type == KeyPress ? WM_KEYDOWN : WM_KEYUP,
                               VirtualKey(XLookupKeysym(&event.xkey, 0)), 0);
            break;
        case ButtonPress:
            if (event.xbutton.button == Button4 || event.xbutton.button == Button5)
                wheel += event.xbutton.button == Button4 ? 120 : -120;
            break;
        case ConfigureNotify:
            if (event.xconfigure.width != window->width || event.xconfigure.height != window->height) {
                window->width = event.xconfigure.width;
                window->height = event.xconfigure.height;
                return Message(msg, window, WM_SIZE, 0, window->width | window->height << 16);
            }
            break;
        /* WA_ACTIVE when shown; WA_INACTIVE with the minimised flag in the high word when hidden. */
        case MapNotify:
            return Message(msg, window, WM_ACTIVATE, 1, 0);
        case UnmapNotify:
            return Message(msg, window, WM_ACTIVATE, 1 << 16, 0);
        case ClientMessage:
            if ((Atom)event.xclient.data.l[0] == deleteWindow)
                return Message(msg, window, WM_CLOSE, 0, 0);
            break;
        }
    }
    return 0;
}

/* Key messages give no WM_CHAR here: nothing reads one. */
int TranslateMessage(const MSG *msg)
{
    return 0;
}

int DispatchMessageA(const MSG *msg)
{
    return msg->hwnd && windowProc ? windowProc(msg->hwnd, msg->message, msg->wParam, msg->lParam) : 0;
}

int DefWindowProcA(void *hwnd, unsigned message, unsigned wParam, int lParam)
{
    return 0;
}

void PostQuitMessage(int code)
{
    quitPosted = 1;
    quitCode = code;
}

int MessageBoxA(void *hwnd, const char *text, const char *caption, unsigned type)
{
    fprintf(stderr, "%s: %s\n", caption, text);
    return 1;
}

/* GDI32 */

int ChoosePixelFormat(Wnd *dc, const PIXELFORMATDESCRIPTOR *descriptor)
{
    /* PFD_SUPPORT_OPENGL and PFD_TYPE_RGBA are the only kinds GLX gives here. */
    if (!(descriptor->dwFlags & 0x20) || descriptor->iPixelType != 0)
        return 0;
    XVisualInfo *visual = ChooseVisual(descriptor->dwFlags & 1, descriptor->cDepthBits, descriptor->cAlphaBits,
                                       descriptor->cStencilBits);
    int format = visual ? (int)visual->visualid : 0;
    XFree(visual);
    return format;
}

/* An X window's visual is fixed when it is made, so only the window's own visual can be set. */
int SetPixelFormat(Wnd *dc, int format, const PIXELFORMATDESCRIPTOR *descriptor)
{
    return format == (int)dc->visual->visualid;
}

int SwapBuffers(Wnd *dc)
{
    glXSwapBuffers(display, dc->window);
    return 1;
}

XFontStruct *CreateFontA(int height, int width, int escapement, int orientation, int weight, unsigned italic,
                         unsigned underline, unsigned strikeOut, unsigned charSet, unsigned outPrecision,
                         unsigned clipPrecision, unsigned quality, unsigned pitchAndFamily, const char *face)
{
    char name[96];
    snprintf(name, sizeof name, "-*-*-%s-r-*--%d-*-*-*-*-*-iso8859-1", weight >= 700 ? "bold" : "medium", abs(height));
    XFontStruct *font = XLoadQueryFont(display, name);
    return font ? font : XLoadQueryFont(display, "fixed");
}

void *SelectObject(Wnd *dc, XFontStruct *font)
{
    XFontStruct *previous = dc->font;
    dc->font = font;
    return previous;
}

/* opengl32's wgl functions */

GLXContext wglCreateContext(Wnd *dc)
{
    return glXCreateContext(display, dc->visual, NULL, True);
}

int wglMakeCurrent(Wnd *dc, GLXContext context)
{
    return display && glXMakeCurrent(display, dc ? dc->window : None, context);
}

int wglDeleteContext(GLXContext context)
{
    glXDestroyContext(display, context);
    return 1;
}

int wglUseFontBitmapsA(Wnd *dc, unsigned first, unsigned count, unsigned listBase)
{
    if (!dc->font)
        return 0;
    glXUseXFont(dc->font->fid, first, count, listBase);
    return 1;
}

/* DINPUT8: the keyboard reports 256 bytes by DIK code, the mouse a DIMOUSESTATE. */

#define DI_OK 0
#define DIERR_INVALIDPARAM ((int)0x80070057)
#define DIERR_NOTACQUIRED ((int)0x8007000C)

typedef struct { void **vtable; int mouse, acquired, lastX, lastY; unsigned dataSize; } Device;
typedef struct { int lX, lY, lZ; unsigned char rgbButtons[4]; } DIMOUSESTATE;

static const GUID directInput8A = { 0xBF798030, 0x483A, 0x4DA2, { 0xAA, 0x99, 0x5D, 0x64, 0xED, 0x36, 0x97, 0x00 } };
static const GUID sysKeyboard = { 0x6F1D2B61, 0xD5A0, 0x11CF, { 0xBF, 0xC7, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };
static const GUID sysMouse = { 0x6F1D2B60, 0xD5A0, 0x11CF, { 0xBF, 0xC7, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };

static void PointerPosition(int *x, int *y, unsigned *buttons)
{
    Window root, child;
    int windowX, windowY;
    XQueryPointer(display, DefaultRootWindow(display), &root, &child, x, y, &windowX, &windowY, buttons);
}

static int Acquire(Device *device)
{
    unsigned buttons;
    if (!device->dataSize || !display)
        return DIERR_INVALIDPARAM;
    if (device->mouse)
        PointerPosition(&device->lastX, &device->lastY, &buttons);
    device->acquired = 1;
    return DI_OK;
}

static int GetDeviceState(Device *device, unsigned size, void *data)
{
    if (!device->acquired)
        return DIERR_NOTACQUIRED;
    if (size != device->dataSize)
        return DIERR_INVALIDPARAM;
    if (device->mouse) {
        DIMOUSESTATE *state = data;
        int x, y;
        unsigned buttons;
        PointerPosition(&x, &y, &buttons);
        state->lX = x - device->lastX;
        state->lY = y - device->lastY;
        state->lZ = wheel;
        state->rgbButtons[0] = buttons & Button1Mask ? 0x80 : 0;
        state->rgbButtons[1] = buttons & Button3Mask ? 0x80 : 0;
        state->rgbButtons[2] = buttons & Button2Mask ? 0x80 : 0;
        state->rgbButtons[3] = 0;
        device->lastX = x;
        device->lastY = y;
        wheel = 0;
    } else {
        char keys[32];
        unsigned char *state = data;
        XQueryKeymap(display, keys);
        for (int code = 0; code < 256; code++)
            state[code] = code < 248 && keys[(code + 8) / 8] & 1 << (code + 8) % 8 ? 0x80 : 0;
    }
    return DI_OK;
}

static int SetDataFormat(Device *device, const DIDATAFORMAT *format)
{
    if (format->dwDataSize != (device->mouse ? sizeof(DIMOUSESTATE) : 256))
        return DIERR_INVALIDPARAM;
    device->dataSize = format->dwDataSize;
    return DI_OK;
}

static int SetCooperativeLevel(Device *device, void *hwnd, unsigned flags)
{
    return hwnd ? DI_OK : DIERR_INVALIDPARAM;
}

static void *deviceVtable[14] = { [7] = Acquire, [9] = GetDeviceState, [11] = SetDataFormat, [13] = SetCooperativeLevel };

static int CreateDevice(void *directInput, const GUID *guid, Device **device, void *outer)
{
    int mouse = !memcmp(guid, &sysMouse, sizeof *guid);
    if (!mouse && memcmp(guid, &sysKeyboard, sizeof *guid))
        return (int)0x80040154; /* DIERR_DEVICENOTREG */
    *device = calloc(1, sizeof **device);
    (*device)->vtable = deviceVtable;
    (*device)->mouse = mouse;
    return DI_OK;
}

static void *directInputVtable[4] = { [3] = CreateDevice };
static struct { void **vtable; } directInput = { directInputVtable };

int DirectInput8Create(void *instance, unsigned version, const GUID *iid, void **out, void *outer)
{
    if (version != 0x0800)
        return version < 0x0800 ? (int)0x8007047E : (int)0x80070481; /* DIERR_OLD/BETADIRECTINPUTVERSION */
    if (memcmp(iid, &directInput8A, sizeof *iid))
        return (int)0x80004002; /* DIERR_NOINTERFACE */
    *out = &directInput;
    return DI_OK;
}

/* msvcrt */

char *itoa(int value, char *buffer, int radix)
{
    char digits[33];
    int length = 0, negative = radix == 10 && value < 0;
    unsigned rest = negative ? 0u - (unsigned)value : (unsigned)value;
    do {
        digits[length++] = "0123456789abcdefghijklmnopqrstuvwxyz"[rest % radix];
        rest /= radix;
    } while (rest);
    char *out = buffer;
    if (negative)
        *out++ = '-';
    while (length)
        *out++ = digits[--length];
    *out = 0;
    return buffer;
}

/* glpng: mipmap 0 is PNG_NOMIPMAP; trans PNG_SOLID (-1) drops the alpha channel, PNG_ALPHA (-2) keeps it. */

unsigned pngBind(const char *file, int mipmap, int trans, pngInfo *info, int wrapst, int minfilter, int magfilter)
{
    png_image image = { .version = PNG_IMAGE_VERSION };
    GLuint name = 0;
    if (!png_image_begin_read_from_file(&image, file))
        return 0;
    int depth = image.format & PNG_FORMAT_FLAG_LINEAR ? 16 : 8, alpha = image.format & PNG_FORMAT_FLAG_ALPHA;
    image.format = trans == -1 ? PNG_FORMAT_RGB : PNG_FORMAT_RGBA;
    void *pixels = malloc(PNG_IMAGE_SIZE(image));
    if (pixels && png_image_finish_read(&image, NULL, pixels, 0, NULL)) {
        glGenTextures(1, &name);
        glBindTexture(GL_TEXTURE_2D, name);
        glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_S, wrapst);
        glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_T, wrapst);
        glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, minfilter);
        glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, magfilter);
        glTexParameteri(GL_TEXTURE_2D, GL_GENERATE_MIPMAP, mipmap != 0);
        glPixelStorei(GL_UNPACK_ALIGNMENT, 1);
        glTexImage2D(GL_TEXTURE_2D, 0, trans == -1 ? GL_RGB : GL_RGBA, image.width, image.height, 0,
                     trans == -1 ? GL_RGB : GL_RGBA, GL_UNSIGNED_BYTE, pixels);
        if (info) {
            info->Width = image.width;
            info->Height = image.height;
            info->Depth = depth;
            info->Alpha = alpha ? depth : 0;
        }
    }
    free(pixels);
    png_image_free(&image);
    return name;
}
