/*
 * Stand-in for the user32.dll and gdi32.dll calls of the GARLAVIO libraries, so that their real
 * code runs on Linux under Mono. It is not Windows and not part of the libraries.
 *
 * Window calls (SetWindowPos, MoveWindow, ShowWindow, SetForegroundWindow) go back into WinForms
 * through Mono's embedding API, so that WinForms keeps its own bounds and visibility right.
 * Screen calls (GetDC, BitBlt, ...) read the X screen with XGetImage into a libgdiplus bitmap,
 * the kind of handle that Mono's Image.FromHbitmap takes.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

#define SWP_NOSIZE 0x0001
#define SWP_SHOWWINDOW 0x0040
#define HWND_TOPMOST (-1)
#define SM_CXSCREEN 0
#define SM_CYSCREEN 1
#define SM_CXVIRTUALSCREEN 78
#define SM_CYVIRTUALSCREEN 79
#define BOUNDS_LOCATION 3
#define BOUNDS_ALL 15

/* ---- WinForms, through Mono's embedding API ---- */

static MonoMethod *winforms_method(const char *klass, const char *name, int argc)
{
	MonoImage *image = mono_image_loaded("System.Windows.Forms");
	MonoClass *c = image ? mono_class_from_name(image, "System.Windows.Forms", klass) : NULL;
	return c ? mono_class_get_method_from_name(c, name, argc) : NULL;
}

static MonoObject *invoke(MonoObject *obj, const char *klass, const char *name, int argc, void **args)
{
	MonoMethod *method = winforms_method(klass, name, argc);
	MonoObject *exc = NULL;
	if (!method)
		return NULL;
	if (obj)
		method = mono_object_get_virtual_method(obj, method);
	return mono_runtime_invoke(method, obj, args, &exc);
}

/* The Control of a window handle, or NULL. */
static MonoObject *control_from_handle(intptr_t handle)
{
	void *args[] = { &handle };
	return invoke(NULL, "Control", "FromHandle", 1, args);
}

static void set_bounds(MonoObject *control, int x, int y, int width, int height, int specified)
{
	void *args[] = { &x, &y, &width, &height, &specified };
	invoke(control, "Control", "SetBounds", 5, args);
}

static void set_flag(MonoObject *obj, const char *klass, const char *setter, int value)
{
	MonoBoolean flag = value != 0;
	void *args[] = { &flag };
	invoke(obj, klass, setter, 1, args);
}

int SetWindowPos(int hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags)
{
	MonoObject *control = control_from_handle(hWnd);
	if (!control)
		return 0;
	set_bounds(control, X, Y, cx, cy, (uFlags & SWP_NOSIZE) ? BOUNDS_LOCATION : BOUNDS_ALL);
	if (hWndInsertAfter == HWND_TOPMOST)
		set_flag(control, "Form", "set_TopMost", 1);
	if (uFlags & SWP_SHOWWINDOW)
	{
		/* Painted at once: the first paint sizes a pop-up and must come before its timer ticks.
		   Mono gives a window at least 2x2 pixels where Windows keeps the 0x0 the caller set. */
		set_flag(control, "Control", "set_Visible", 1);
		invoke(control, "Control", "Refresh", 0, NULL);
	}
	return 1;
}

int MoveWindow(int hWnd, int X, int Y, int nWidth, int nHeight, int bRepaint)
{
	MonoObject *control = control_from_handle(hWnd);
	if (!control)
		return 0;
	set_bounds(control, X, Y, nWidth, nHeight, BOUNDS_ALL);
	return 1;
}

int ShowWindow(int hWnd, int nCmdShow)
{
	MonoObject *control = control_from_handle(hWnd);
	if (!control)
		return 0;
	set_flag(control, "Control", "set_Visible", nCmdShow != 0);
	return 1;
}

int SetForegroundWindow(intptr_t hWnd)
{
	MonoObject *control = control_from_handle(hWnd);
	if (!control)
		return 0;
	invoke(control, "Form", "Activate", 0, NULL);
	return 1;
}

/* There is no taskbar window here. */
void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	return NULL;
}

/* ---- The screen, through X11 and libgdiplus ---- */

typedef struct
{
	Window window;	/* the window a window DC reads, 0 for a memory DC */
	void *bitmap;	/* the GpBitmap selected into a memory DC */
} DC;

static Display *display(void)
{
	static Display *shared;
	if (!shared)
		shared = XOpenDisplay(NULL);
	return shared;
}

static void *gdiplus(const char *name)
{
	static void *library;
	if (!library)
		library = dlopen("libgdiplus.so.0", RTLD_LAZY);
	return library ? dlsym(library, name) : NULL;
}

void *GetDesktopWindow(void)
{
	return display() ? (void *)DefaultRootWindow(display()) : NULL;
}

int GetSystemMetrics(int nIndex)
{
	if (!display())
		return 0;
	if (nIndex == SM_CXSCREEN || nIndex == SM_CXVIRTUALSCREEN)
		return DisplayWidth(display(), DefaultScreen(display()));
	if (nIndex == SM_CYSCREEN || nIndex == SM_CYVIRTUALSCREEN)
		return DisplayHeight(display(), DefaultScreen(display()));
	return 0;
}

void *GetDC(void *hWnd)
{
	DC *dc = calloc(1, sizeof(DC));
	dc->window = (Window)hWnd;
	return dc;
}

int ReleaseDC(void *hWnd, void *hDC)
{
	free(hDC);
	return 1;
}

void *CreateCompatibleDC(void *hDC)
{
	return calloc(1, sizeof(DC));
}

int DeleteDC(void *hDC)
{
	free(hDC);
	return 1;
}

void *CreateCompatibleBitmap(void *hDC, int nWidth, int nHeight)
{
	int (*create)(int, int, int, int, void *, void **) = gdiplus("GdipCreateBitmapFromScan0");
	void *bitmap = NULL;
	if (!create || create(nWidth, nHeight, 0, 0x0026200A /* 32bpp ARGB */, NULL, &bitmap) != 0)
		return NULL;
	return bitmap;
}

int DeleteObject(void *hObject)
{
	int (*dispose)(void *) = gdiplus("GdipDisposeImage");
	return dispose && dispose(hObject) == 0;
}

void *SelectObject(void *hDC, void *hObject)
{
	DC *dc = hDC;
	void *old = dc->bitmap;
	dc->bitmap = hObject;
	return old;
}

int BitBlt(void *hObject, int nXDest, int nYDest, int nWidth, int nHeight, void *hObjectSource, int nXSrc, int nYSrc, int dwRop)
{
	DC *dest = hObject, *source = hObjectSource;
	int (*set_pixel)(void *, int, int, unsigned int) = gdiplus("GdipBitmapSetPixel");
	XImage *image;
	int x, y;

	if (!display() || !set_pixel || !dest->bitmap || !source->window)
		return 0;
	image = XGetImage(display(), source->window, nXSrc, nYSrc, nWidth, nHeight, AllPlanes, ZPixmap);
	if (!image)
		return 0;
	for (y = 0; y < nHeight; y++)
		for (x = 0; x < nWidth; x++)
			set_pixel(dest->bitmap, nXDest + x, nYDest + y, 0xFF000000u | (XGetPixel(image, x, y) & 0xFFFFFF));
	XDestroyImage(image);
	return 1;
}
