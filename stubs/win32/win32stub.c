/*
 * Stand-in for the Windows API under Mono on Linux: the functions of kernel32.dll, user32.dll
 * and gdi32.dll that the project's DllImports name, with their signatures and (ANSI) character
 * set. The assemblies' .config files map those three DLL names onto this library.
 *
 * kernel32: ini files, read and written by Windows' rules ("\" is a path separator).
 * user32, gdi32: done on this machine's X11 display ($DISPLAY), where a window handle is an X
 * window id, as WinForms handles are under Mono. A window DC is the window's pixels as X shows
 * them; BitBlt draws them into the HDC that Graphics.GetHdc() hands out, which under Mono is
 * libgdiplus' GpGraphics, through libgdiplus' own exported calls.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef int BOOL;
typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef BOOL (*WNDENUMPROC)(Window hwnd, intptr_t lparam);

/* ---------------------------------------------------------------- kernel32: ini files */

/* Reads the file's lines; *path is file with "\" taken as a path separator. */
static char *read_ini(const char *file, char **path, char ***lines, int *count)
{
	char *p, *text = NULL;
	*path = strdup(file);
	for (p = *path; *p; p++)
		if (*p == '\\') *p = '/';
	*lines = NULL;
	*count = 0;
	FILE *f = fopen(*path, "rb");
	if (f) {
		fseek(f, 0, SEEK_END);
		long len = ftell(f);
		fseek(f, 0, SEEK_SET);
		text = malloc(len + 1);
		len = fread(text, 1, len, f);
		text[len] = 0;
		fclose(f);
		*lines = malloc(sizeof(char *) * (len + 1));
		for (p = text; *p;) {
			(*lines)[(*count)++] = p;
			char *nl = strchr(p, '\n');
			if (!nl) break;
			*nl = 0;
			p = nl + 1;
		}
		for (int i = 0; i < *count; i++) {
			size_t n = strlen((*lines)[i]);
			if (n && (*lines)[i][n - 1] == '\r') (*lines)[i][n - 1] = 0;
		}
	}
	return text;
}

/* Whether the text from s to e, trimmed, is name, ignoring case. */
static int same_name(const char *s, const char *e, const char *name)
{
	while (s < e && (*s == ' ' || *s == '\t')) s++;
	while (e > s && (e[-1] == ' ' || e[-1] == '\t')) e--;
	return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/* The line's section name, when it is a section header. */
static int is_section(const char *line, const char *name)
{
	const char *s = line + strspn(line, " \t"), *e = strchr(line, ']');
	return *s == '[' && e && (!name || same_name(s + 1, e, name));
}

/* The line's value, when it holds key. */
static const char *key_value(const char *line, const char *key)
{
	const char *eq = strchr(line, '=');
	if (!eq || !same_name(line, eq, key)) return NULL;
	return eq + 1;
}

/* Finds key in section: *sec is the header's line (-1 when absent), *at the key's line (-1 when
 * absent) and *end the section's last non-blank line. */
static void find_key(char **lines, int count, const char *app, const char *key, int *sec, int *at, int *end)
{
	*sec = *at = *end = -1;
	for (int i = 0; i < count; i++) {
		if (is_section(lines[i], NULL)) {
			if (*sec >= 0) break;
			if (is_section(lines[i], app)) *sec = *end = i;
			continue;
		}
		if (*sec < 0) continue;
		if (lines[i][strspn(lines[i], " \t")]) *end = i;
		if (key_value(lines[i], key)) {
			*at = i;
			break;
		}
	}
}

uint32_t GetPrivateProfileString(const char *app, const char *key, const char *def, char *buf, uint32_t size, const char *file)
{
	char **lines;
	int count, sec, at, end;
	char *path;
	if (!size) return 0;
	char *text = read_ini(file, &path, &lines, &count);
	find_key(lines, count, app, key, &sec, &at, &end);
	const char *s = def ? def : "", *e;
	if (at >= 0) s = key_value(lines[at], key);
	s += strspn(s, " \t");
	for (e = s + strlen(s); e > s && (e[-1] == ' ' || e[-1] == '\t'); e--) ;
	uint32_t n = (uint32_t)(e - s) < size - 1 ? (uint32_t)(e - s) : size - 1;
	memcpy(buf, s, n);
	buf[n] = 0;
	free(text);
	free(lines);
	free(path);
	return n;
}

BOOL WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
	char **lines;
	int count, sec, at, end;
	char *path, *text = read_ini(file, &path, &lines, &count);
	find_key(lines, count, app, key, &sec, &at, &end);
	FILE *f = fopen(path, "wb");
	if (f) {
		/* The key replaces its line, or goes after the section's last line; a missing section
		 * is added at the end of the file. */
		for (int i = 0; i < count; i++) {
			if (i != at) fprintf(f, "%s\r\n", lines[i]);
			if (i == (at >= 0 ? at : end)) fprintf(f, "%s=%s\r\n", key, value);
		}
		if (sec < 0) fprintf(f, "[%s]\r\n%s=%s\r\n", app, key, value);
		fclose(f);
	}
	free(text);
	free(lines);
	free(path);
	return f != NULL;
}

/* ---------------------------------------------------------------- the X display */

static Display *dpy;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int (*old_handler)(Display *, XErrorEvent *);
static int x_error;

static int on_error(Display *d, XErrorEvent *e)
{
	x_error = e->error_code;
	return 0;
}

/* Each call runs under one lock on this library's own connection; X errors (a window that is
 * gone, say) are caught and make the call fail instead of ending the process. */
static Display *begin(void)
{
	pthread_mutex_lock(&lock);
	if (!dpy) dpy = XOpenDisplay(NULL);
	if (dpy) old_handler = XSetErrorHandler(on_error);
	x_error = 0;
	return dpy;
}

static int end(int result)
{
	if (dpy) {
		XSync(dpy, False);
		XSetErrorHandler(old_handler);
	}
	pthread_mutex_unlock(&lock);
	return result;
}

static Window root(void)
{
	return DefaultRootWindow(dpy);
}

static BOOL geometry(Window w, XWindowAttributes *a)
{
	return w && XGetWindowAttributes(dpy, w, a);
}

static BOOL translate(Window from, Window to, POINT *p)
{
	Window child;
	int x, y;
	if (!from || !to || !XTranslateCoordinates(dpy, from, to, p->x, p->y, &x, &y, &child)) return 0;
	p->x = x;
	p->y = y;
	return 1;
}

/* ---------------------------------------------------------------- user32 */

BOOL SetProcessDPIAware(void)
{
	return 1;
}

BOOL IsWindow(Window w)
{
	XWindowAttributes a;
	if (!begin()) return end(0);
	return end(geometry(w, &a));
}

BOOL GetWindowRect(Window w, RECT *r)
{
	XWindowAttributes a;
	POINT p = { 0, 0 };
	if (!begin()) return end(0);
	if (!geometry(w, &a) || !translate(w, root(), &p)) return end(0);
	r->left = p.x;
	r->top = p.y;
	r->right = p.x + a.width;
	r->bottom = p.y + a.height;
	return end(1);
}

BOOL GetClientRect(Window w, RECT *r)
{
	XWindowAttributes a;
	if (!begin()) return end(0);
	if (!geometry(w, &a)) return end(0);
	r->left = r->top = 0;
	r->right = a.width;
	r->bottom = a.height;
	return end(1);
}

BOOL ClientToScreen(Window w, POINT *p)
{
	if (!begin()) return end(0);
	return end(translate(w, root(), p));
}

BOOL ScreenToClient(Window w, POINT *p)
{
	if (!begin()) return end(0);
	return end(translate(root(), w, p));
}

/* The deepest mapped window under the screen point. */
Window WindowFromPoint(POINT pt)
{
	Window w, child;
	int x, y;
	if (!begin()) return end(0);
	for (w = root(); XTranslateCoordinates(dpy, root(), w, pt.x, pt.y, &x, &y, &child) && child; w = child) ;
	end(0);
	return w;
}

BOOL SetForegroundWindow(Window w)
{
	if (!begin()) return end(0);
	if (!w) return end(0);
	XRaiseWindow(dpy, w);
	XSetInputFocus(dpy, w, RevertToParent, CurrentTime);
	XSync(dpy, False);
	return end(x_error == 0);
}

/* Iconic when the window manager's WM_STATE says IconicState. */
BOOL IsIconic(Window w)
{
	Atom type;
	int format;
	unsigned long n, rest;
	unsigned char *data = NULL;
	BOOL iconic = 0;
	if (!begin()) return end(0);
	if (w && XGetWindowProperty(dpy, w, XInternAtom(dpy, "WM_STATE", False), 0, 1, False, AnyPropertyType,
			&type, &format, &n, &rest, &data) == Success && data && n && format == 32)
		iconic = *(unsigned long *)data == IconicState;
	if (data) XFree(data);
	return end(iconic);
}

static int copy_text(const char *s, char *buf, int size)
{
	int n = s ? (int)strlen(s) : 0;
	if (size <= 0) return 0;
	if (n > size - 1) n = size - 1;
	memcpy(buf, s ? s : "", n);
	buf[n] = 0;
	return n;
}

/* The class of the window's WM_CLASS hint. */
int GetClassName(Window w, char *buf, int size)
{
	XClassHint hint = { NULL, NULL };
	if (!begin()) return end(copy_text(NULL, buf, size));
	int n = copy_text(w && XGetClassHint(dpy, w, &hint) ? hint.res_class : NULL, buf, size);
	if (hint.res_name) XFree(hint.res_name);
	if (hint.res_class) XFree(hint.res_class);
	return end(n);
}

/* The window's title: _NET_WM_NAME, else WM_NAME. */
int GetWindowText(Window w, char *buf, int size)
{
	Atom type;
	int format;
	unsigned long n, rest;
	unsigned char *data = NULL;
	char *name = NULL;
	if (!begin()) return end(copy_text(NULL, buf, size));
	if (w && XGetWindowProperty(dpy, w, XInternAtom(dpy, "_NET_WM_NAME", False), 0, 1024, False,
			XInternAtom(dpy, "UTF8_STRING", False), &type, &format, &n, &rest, &data) == Success && data) {
		int len = copy_text((char *)data, buf, size);
		XFree(data);
		return end(len);
	}
	int len = copy_text(w && XFetchName(dpy, w, &name) ? name : NULL, buf, size);
	if (name) XFree(name);
	return end(len);
}

/* The X parent; 0 for a top-level window. */
Window GetParent(Window w)
{
	Window r = 0, parent = 0, *children = NULL;
	unsigned int n;
	if (!begin()) return end(0);
	if (!w || !XQueryTree(dpy, w, &r, &parent, &children, &n)) parent = 0;
	if (children) XFree(children);
	end(0);
	return parent == r ? 0 : parent;
}

static void descendants(Window w, Window **list, int *count, int *cap)
{
	Window r, parent, *children = NULL;
	unsigned int n;
	if (!XQueryTree(dpy, w, &r, &parent, &children, &n)) return;
	/* X lists children bottom first; Windows enumerates from the top. */
	for (int i = (int)n - 1; i >= 0; i--) {
		if (*count == *cap) *list = realloc(*list, sizeof(Window) * (*cap = *cap * 2 + 16));
		(*list)[(*count)++] = children[i];
		descendants(children[i], list, count, cap);
	}
	if (children) XFree(children);
}

/* Calls proc for every descendant of parent, depth first, until it returns FALSE. The list is
 * taken first, so proc may call back into this library. */
BOOL EnumChildWindows(Window parent, WNDENUMPROC proc, intptr_t lparam)
{
	Window *list = NULL;
	int count = 0, cap = 0;
	if (!begin()) return end(0);
	descendants(parent ? parent : root(), &list, &count, &cap);
	end(0);
	for (int i = 0; i < count && proc(list[i], lparam); i++) ;
	free(list);
	return 1;
}

/* A window DC: the window whose pixels it reads; window 0 is the whole screen. */
typedef struct { Window w; } WindowDC;

WindowDC *GetWindowDC(Window w)
{
	XWindowAttributes a;
	if (!begin()) return (WindowDC *)(intptr_t)end(0);
	if (!w) w = root();
	if (!geometry(w, &a)) return (WindowDC *)(intptr_t)end(0);
	WindowDC *dc = malloc(sizeof(WindowDC));
	dc->w = w;
	end(0);
	return dc;
}

int ReleaseDC(Window w, WindowDC *dc)
{
	free(dc);
	return dc != NULL;
}

/* ---------------------------------------------------------------- gdi32 */

#define LOGPIXELSX 88
#define LOGPIXELSY 90

/* Pixels per inch of the X screen, from its size in pixels and millimetres. */
int GetDeviceCaps(WindowDC *dc, int index)
{
	int value = 0;
	if (!begin()) return end(0);
	int s = DefaultScreen(dpy);
	if (index == LOGPIXELSX && DisplayWidthMM(dpy, s) > 0)
		value = (int)(DisplayWidth(dpy, s) * 25.4 / DisplayWidthMM(dpy, s) + 0.5);
	if (index == LOGPIXELSY && DisplayHeightMM(dpy, s) > 0)
		value = (int)(DisplayHeight(dpy, s) * 25.4 / DisplayHeightMM(dpy, s) + 0.5);
	return end(value);
}

#define PixelFormat32bppARGB 0x26200A

typedef struct {
	int (*GetDC)(void *graphics, void **hdc);
	int (*ReleaseDC)(void *graphics, void *hdc);
	int (*CreateBitmapFromScan0)(int w, int h, int stride, int format, unsigned char *scan0, void **bitmap);
	int (*DrawImageRectI)(void *graphics, void *image, int x, int y, int w, int h);
	int (*DisposeImage)(void *image);
} Gdiplus;

static int load_gdiplus(Gdiplus *g)
{
	void *lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
	if (!lib) return 0;
	g->GetDC = dlsym(lib, "GdipGetDC");
	g->ReleaseDC = dlsym(lib, "GdipReleaseDC");
	g->CreateBitmapFromScan0 = dlsym(lib, "GdipCreateBitmapFromScan0");
	g->DrawImageRectI = dlsym(lib, "GdipDrawImageRectI");
	g->DisposeImage = dlsym(lib, "GdipDisposeImage");
	return g->GetDC && g->ReleaseDC && g->CreateBitmapFromScan0 && g->DrawImageRectI && g->DisposeImage;
}

static int mask_shift(unsigned long mask)
{
	return mask ? __builtin_ctzl(mask) : 0;
}

/* Copies the source window's pixels at (xs, ys) into the GDI+ graphics that hdc is, at (xd, yd),
 * as SRCCOPY does (the only rop the project passes). Only the part that lies inside the window and
 * on the screen is copied. */
BOOL BitBlt(void *hdc, int xd, int yd, int w, int h, WindowDC *src, int xs, int ys, uint32_t rop)
{
	XWindowAttributes a;
	Gdiplus g;
	POINT origin = { 0, 0 };
	if (!src || !hdc || !load_gdiplus(&g)) return 0;
	if (!begin()) return end(0);
	if (!geometry(src->w, &a) || !translate(src->w, root(), &origin)) return end(0);
	int x0 = xs, y0 = ys, x1 = xs + w, y1 = ys + h;
	if (x0 < 0) x0 = 0;
	if (y0 < 0) y0 = 0;
	if (x0 < -origin.x) x0 = -origin.x;
	if (y0 < -origin.y) y0 = -origin.y;
	if (x1 > a.width) x1 = a.width;
	if (y1 > a.height) y1 = a.height;
	int right = DisplayWidth(dpy, DefaultScreen(dpy)) - origin.x, bottom = DisplayHeight(dpy, DefaultScreen(dpy)) - origin.y;
	if (x1 > right) x1 = right;
	if (y1 > bottom) y1 = bottom;
	if (x1 <= x0 || y1 <= y0) return end(0);
	XImage *img = XGetImage(dpy, src->w, x0, y0, x1 - x0, y1 - y0, AllPlanes, ZPixmap);
	if (!img) return end(0);
	int cw = x1 - x0, ch = y1 - y0;
	uint32_t *argb = malloc(sizeof(uint32_t) * cw * ch);
	int rs = mask_shift(img->red_mask), gs = mask_shift(img->green_mask), bs = mask_shift(img->blue_mask);
	for (int y = 0; y < ch; y++)
		for (int x = 0; x < cw; x++) {
			unsigned long p = XGetPixel(img, x, y);
			argb[y * cw + x] = 0xFF000000u | (uint32_t)((p & img->red_mask) >> rs) << 16
				| (uint32_t)((p & img->green_mask) >> gs) << 8 | (uint32_t)((p & img->blue_mask) >> bs);
		}
	XDestroyImage(img);
	end(0);

	/* The HDC stays handed out while BitBlt runs, so it is given back for the drawing and then
	 * taken again for the caller's ReleaseHdc. */
	void *bitmap = NULL, *again = NULL;
	int ok = g.CreateBitmapFromScan0(cw, ch, cw * 4, PixelFormat32bppARGB, (unsigned char *)argb, &bitmap) == 0;
	g.ReleaseDC(hdc, hdc);
	if (ok) ok = g.DrawImageRectI(hdc, bitmap, xd + x0 - xs, yd + y0 - ys, cw, ch) == 0;
	g.GetDC(hdc, &again);
	if (bitmap) g.DisposeImage(bitmap);
	free(argb);
	return ok;
}
