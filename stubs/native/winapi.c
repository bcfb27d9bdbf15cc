/*
 * A stand-in for the Windows user32, gdi32 and kernel32 calls this program makes, for running
 * it under Mono on Linux. It holds only the functions the program's DllImports declare, with
 * their signatures as Mono marshals them on Linux x64 (BOOL and bool as int, CharSet.Auto
 * strings as UTF-8, one C calling convention). App.config maps user32/gdi32/kernel32 to it
 * with dllmap.
 *
 * What Linux can do is done for real: free disk space (statvfs), window properties (a table in
 * this process) and hot keys (a table in this process, whose keys are grabbed on the X display).
 * The rest answers as Windows does when the call succeeds, so that the program's own paths run:
 * there are no Windows windows to show, raise or enumerate, and no message delivery between
 * processes.
 *
 * Build: gcc -shared -fPIC -O2 -o libmidadorwin.so stubs/native/winapi.c -lX11
 */

#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <poll.h>
#include <unistd.h>
#include <sys/statvfs.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

typedef int (*EnumWindowsProc)(void *hWnd, int lParam);

/* ---- user32 ---------------------------------------------------------------------------- */

int ShowWindowAsync(void *hWnd, int nCmdShow)
{
	return 1;
}

int SetForegroundWindow(void *hWnd)
{
	return 1;
}

/* No top-level windows of other programs are known here: the walk ends at once. */
int EnumWindows(EnumWindowsProc lpEnumFunc, int lParam)
{
	return 1;
}

int EnumChildWindows(void *hWndParent, EnumWindowsProc lpEnumFunc, int lParam)
{
	return 1;
}

/*
 * Hot keys registered in this process, kept by Windows' rules: a key with its modifiers can be
 * registered only once; UnregisterHotKey frees what a window registered under an id.
 */
struct hotkey
{
	void *hWnd;
	int id;
	unsigned int mods;
	unsigned int vk;
	struct hotkey *next;
};

static struct hotkey *hotkeys = NULL;
static pthread_mutex_t hotkeys_lock = PTHREAD_MUTEX_INITIALIZER;

/*
 * The table's keys are grabbed on the root window of the X display (DISPLAY), through a
 * connection and a thread of this library's own; only that thread uses the connection. Told
 * through a pipe that the table changed, it grabs the keys again, each also with Caps Lock and
 * Num Lock, which do not stop a hot key; the change waits for the grabs, so a key registered
 * works once the call returns. A press of one is posted to its window as WM_HOTKEY:
 * Mono's X11 driver reads an X ClientMessage of the atom _SWF_PostMessageAtom, sent to the X
 * window that is the window's handle, as the posted message { hwnd, message, wParam, lParam }.
 * Without a display the table alone answers.
 */
static Display *display = NULL;
static Atom post_atom;
static int wake[2];
static unsigned int changes = 0, grabs = 0;
static pthread_cond_t grabbed = PTHREAD_COND_INITIALIZER;
static int (*mono_errors)(Display *, XErrorEvent *);

/* The virtual-key codes the program can register: letters, digits, F1-F12 and [ ]. */
static KeySym keysym(unsigned int vk)
{
	if ((vk >= '0' && vk <= '9') || (vk >= 'A' && vk <= 'Z'))
		return vk;
	if (vk >= 0x70 && vk <= 0x7B)
		return XK_F1 + (vk - 0x70);
	if (vk == 0xDB)
		return XK_bracketleft;
	if (vk == 0xDD)
		return XK_bracketright;
	return NoSymbol;
}

/* MOD_ALT, MOD_CONTROL, MOD_SHIFT, MOD_WIN */
static unsigned int xmods(unsigned int mods)
{
	return (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0) | (mods & 4 ? ShiftMask : 0) |
		(mods & 8 ? Mod4Mask : 0);
}

/* A key another client holds is not grabbed; the errors of this connection end here. */
static int hotkey_errors(Display *d, XErrorEvent *e)
{
	return d == display ? 0 : mono_errors(d, e);
}

static void grab_hotkeys(void)
{
	static const unsigned int locks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
	Window root = DefaultRootWindow(display);
	struct hotkey *h;
	KeyCode code;
	int i;

	XUngrabKey(display, AnyKey, AnyModifier, root);
	pthread_mutex_lock(&hotkeys_lock);
	for (h = hotkeys; h != NULL; h = h->next)
		if ((code = XKeysymToKeycode(display, keysym(h->vk))) != 0)
			for (i = 0; i < 4; i++)
				XGrabKey(display, code, xmods(h->mods) | locks[i], root, False, GrabModeAsync,
					GrabModeAsync);
	XSync(display, False);
	grabs = changes;
	pthread_cond_broadcast(&grabbed);
	pthread_mutex_unlock(&hotkeys_lock);
}

static void post_hotkey(XKeyEvent *k)
{
	struct hotkey *h;
	XEvent m;

	pthread_mutex_lock(&hotkeys_lock);
	for (h = hotkeys; h != NULL; h = h->next)
		if (XKeysymToKeycode(display, keysym(h->vk)) == k->keycode &&
			xmods(h->mods) == (k->state & (Mod1Mask | ControlMask | ShiftMask | Mod4Mask))) {
			memset(&m, 0, sizeof m);
			m.xclient.type = ClientMessage;
			m.xclient.window = (Window)h->hWnd;
			m.xclient.message_type = post_atom;
			m.xclient.format = 32;
			m.xclient.data.l[0] = (long)h->hWnd;
			m.xclient.data.l[1] = 0x0312;	/* WM_HOTKEY */
			m.xclient.data.l[2] = h->id;
			XSendEvent(display, m.xclient.window, False, NoEventMask, &m);
		}
	pthread_mutex_unlock(&hotkeys_lock);
	XFlush(display);
}

static void *hotkey_thread(void *arg)
{
	struct pollfd fds[2] = { { ConnectionNumber(display), POLLIN, 0 }, { wake[0], POLLIN, 0 } };
	XEvent e;
	char c;

	for (;;) {
		if (fds[1].revents != 0 && read(wake[0], &c, 1) == 1)
			grab_hotkeys();
		while (XPending(display)) {
			XNextEvent(display, &e);
			if (e.type == KeyPress)
				post_hotkey(&e.xkey);
		}
		poll(fds, 2, -1);
	}
	return NULL;
}

/* Called with the table locked, after a change: the first call opens the display. */
static void hotkeys_changed(void)
{
	static int opened = 0;
	pthread_t t;

	if (!opened++ && pipe(wake) == 0 && (display = XOpenDisplay(NULL)) != NULL) {
		post_atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
		mono_errors = XSetErrorHandler(hotkey_errors);
		pthread_create(&t, NULL, hotkey_thread, NULL);
	}
	if (display != NULL && write(wake[1], "", 1) == 1)
		for (changes++; grabs != changes; )
			pthread_cond_wait(&grabbed, &hotkeys_lock);
}

int RegisterHotKey(void *hWnd, int id, unsigned int fsModifiers, unsigned int vk)
{
	struct hotkey *h;
	int ok = 1;

	pthread_mutex_lock(&hotkeys_lock);
	for (h = hotkeys; h != NULL; h = h->next)
		if (h->mods == fsModifiers && h->vk == vk)
			ok = 0;
	if (ok && (h = malloc(sizeof *h)) != NULL) {
		h->hWnd = hWnd;
		h->id = id;
		h->mods = fsModifiers;
		h->vk = vk;
		h->next = hotkeys;
		hotkeys = h;
		hotkeys_changed();
	} else
		ok = 0;
	pthread_mutex_unlock(&hotkeys_lock);
	return ok;
}

int UnregisterHotKey(void *hWnd, int id)
{
	struct hotkey **p;
	struct hotkey *h;
	int ok = 0;

	pthread_mutex_lock(&hotkeys_lock);
	for (p = &hotkeys; *p != NULL; p = &(*p)->next)
		if ((*p)->hWnd == hWnd && (*p)->id == id) {
			h = *p;
			*p = h->next;
			free(h);
			ok = 1;
			hotkeys_changed();
			break;
		}
	pthread_mutex_unlock(&hotkeys_lock);
	return ok;
}

/* Messages go through Mono's own queue; nothing is delivered from here. */
intptr_t SendMessage(void *hWnd, int Msg, intptr_t wParam, void *lParam)
{
	return 0;
}

/* Window properties: the data stored under a name for a window, as SetProp/GetProp keep it. */
struct prop
{
	void *hWnd;
	char *name;
	void *data;
	struct prop *next;
};

static struct prop *props = NULL;
static pthread_mutex_t props_lock = PTHREAD_MUTEX_INITIALIZER;

int SetProp(void *hWnd, const char *lpString, void *hData)
{
	struct prop *p;
	int ok = 1;

	if (lpString == NULL)
		return 0;
	pthread_mutex_lock(&props_lock);
	for (p = props; p != NULL; p = p->next)
		if (p->hWnd == hWnd && strcmp(p->name, lpString) == 0)
			break;
	if (p == NULL) {
		p = malloc(sizeof *p);
		if (p == NULL || (p->name = strdup(lpString)) == NULL) {
			free(p);
			ok = 0;
		} else {
			p->hWnd = hWnd;
			p->next = props;
			props = p;
		}
	}
	if (ok)
		p->data = hData;
	pthread_mutex_unlock(&props_lock);
	return ok;
}

void *GetProp(void *hWnd, const char *lpString)
{
	struct prop *p;
	void *data = NULL;

	if (lpString == NULL)
		return NULL;
	pthread_mutex_lock(&props_lock);
	for (p = props; p != NULL; p = p->next)
		if (p->hWnd == hWnd && strcmp(p->name, lpString) == 0) {
			data = p->data;
			break;
		}
	pthread_mutex_unlock(&props_lock);
	return data;
}

/* ---- gdi32 ----------------------------------------------------------------------------- */

/*
 * The device context is not Windows': the answers are those of a 600 dpi Letter printer with
 * 1/6 inch hard margins.
 */
short GetDeviceCaps(unsigned int hdc, unsigned short nIndex)
{
	switch (nIndex) {
	case 4:		/* HORZSIZE, mm */
		return 207;
	case 6:		/* VERTSIZE, mm */
		return 271;
	case 8:		/* HORZRES, pixels */
		return 4900;
	case 10:	/* VERTRES, pixels */
		return 6400;
	case 112:	/* PHYSICALOFFSETX, pixels */
		return 100;
	case 113:	/* PHYSICALOFFSETY, pixels */
		return 100;
	}
	return 0;
}

/* ---- kernel32 -------------------------------------------------------------------------- */

/*
 * A leading drive ("C:") is dropped and backslashes become slashes, so "C:\" asks about "/".
 * NULL asks about the current directory's file system.
 */
int GetDiskFreeSpaceEx(const char *lpDirectoryName, uint64_t *lpFreeBytesAvailable,
	uint64_t *lpTotalNumberOfBytes, uint64_t *lpTotalNumberOfFreeBytes)
{
	struct statvfs st;
	char *path;
	char *c;
	const char *s = lpDirectoryName != NULL ? lpDirectoryName : ".";
	int rc;

	if (s[0] != '\0' && s[1] == ':')
		s += 2;
	path = malloc(strlen(s) + 2);
	if (path == NULL)
		return 0;
	strcpy(path, s[0] != '\0' ? s : "/");
	for (c = path; *c != '\0'; c++)
		if (*c == '\\')
			*c = '/';
	rc = statvfs(path, &st);
	free(path);
	if (rc != 0)
		return 0;
	if (lpFreeBytesAvailable != NULL)
		*lpFreeBytesAvailable = (uint64_t)st.f_bavail * st.f_frsize;
	if (lpTotalNumberOfBytes != NULL)
		*lpTotalNumberOfBytes = (uint64_t)st.f_blocks * st.f_frsize;
	if (lpTotalNumberOfFreeBytes != NULL)
		*lpTotalNumberOfFreeBytes = (uint64_t)st.f_bfree * st.f_frsize;
	return 1;
}
