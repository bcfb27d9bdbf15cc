/*
 * A stand-in for the Windows user32, gdi32 and kernel32 calls this program makes, for running
 * it under Mono on Linux. It holds only the functions the program's DllImports declare, with
 * their signatures as Mono marshals them on Linux x64 (BOOL and bool as int, CharSet.Auto
 * strings as UTF-8, one C calling convention). App.config maps user32/gdi32/kernel32 to it
 * with dllmap.
 *
 * What Linux can do is done for real: free disk space (statvfs), window properties and hot key
 * registrations (tables in this process). The rest answers as Windows does when the call
 * succeeds, so that the program's own paths run: there are no Windows windows to show, raise or
 * enumerate, no system-wide key presses, and no message delivery between processes.
 *
 * Build: gcc -shared -fPIC -O2 -o libmidadorwin.so stubs/native/winapi.c
 */

#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <sys/statvfs.h>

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
 * registered only once; UnregisterHotKey frees what a window registered under an id. No key
 * press is ever seen here, so WM_HOTKEY never comes from this table.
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
