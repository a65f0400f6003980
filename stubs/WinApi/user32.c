/*
 * Stand-in for the Windows user32.dll on Linux (built as libuser32.so, loaded by Mono for
 * [DllImport("user32.dll")]). It answers the imports of 008 MainCtrl.PostMessageToSpm:
 *   FindWindow             there is no suite window on this machine: always 0 (not found)
 *   RegisterWindowMessage  the same id (0xC000..0xFFFF) for the same name, ignoring case
 *   PostMessage            no window can receive it: fails with ERROR_INVALID_WINDOW_HANDLE
 * Each is exported under its plain name (MainCtrl's EntryPoint, strings as UTF-8 char*) and
 * with the A (char*) and W (UTF-16) suffixes Mono may probe.
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <pthread.h>

#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_INVALID_PARAMETER     87
#define ERROR_NOT_ENOUGH_MEMORY     8

typedef int BOOL;
typedef uint16_t WCHAR;

/* The Win32 error code of a failing call goes to errno, which Mono keeps for
 * Marshal.GetLastWin32Error when an import says SetLastError = true. */
static BOOL fail(uint32_t code)
{
	errno = (int)code;
	return 0;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	(void)lpClassName;
	(void)lpWindowName;
	return NULL;
}

void *FindWindowA(const char *lpClassName, const char *lpWindowName)
{
	return FindWindow(lpClassName, lpWindowName);
}

void *FindWindowW(const WCHAR *lpClassName, const WCHAR *lpWindowName)
{
	(void)lpClassName;
	(void)lpWindowName;
	return NULL;
}

/* Registered message names; message ids are 0xC000 + index, as Windows hands them out. */
static char *names[0x4000];
static unsigned name_count;
static pthread_mutex_t names_lock = PTHREAD_MUTEX_INITIALIZER;

static unsigned register_name(char *name) /* takes ownership of name */
{
	unsigned i, id = 0;

	pthread_mutex_lock(&names_lock);
	for (i = 0; i < name_count; i++)
		if (strcasecmp(names[i], name) == 0)
			break;
	if (i < name_count)
	{
		free(name);
		id = 0xC000 + i;
	}
	else if (name_count < sizeof names / sizeof names[0])
	{
		names[name_count] = name;
		id = 0xC000 + name_count++;
	}
	else
		free(name);
	pthread_mutex_unlock(&names_lock);
	if (id == 0)
		fail(ERROR_NOT_ENOUGH_MEMORY);
	return id;
}

unsigned RegisterWindowMessage(const char *lpString)
{
	char *name;

	if (lpString == NULL || lpString[0] == 0)
		return fail(ERROR_INVALID_PARAMETER);
	name = strdup(lpString);
	if (name == NULL)
		return fail(ERROR_NOT_ENOUGH_MEMORY);
	return register_name(name);
}

unsigned RegisterWindowMessageA(const char *lpString)
{
	return RegisterWindowMessage(lpString);
}

unsigned RegisterWindowMessageW(const WCHAR *lpString)
{
	size_t n = 0, i, o = 0;
	char *name;

	if (lpString == NULL || lpString[0] == 0)
		return fail(ERROR_INVALID_PARAMETER);
	while (lpString[n])
		n++;
	/* UTF-8, unit by unit (a surrogate pair gives two 3-byte sequences): only compared. */
	name = malloc(n * 3 + 1);
	if (name == NULL)
		return fail(ERROR_NOT_ENOUGH_MEMORY);
	for (i = 0; i < n; i++)
	{
		WCHAR c = lpString[i];
		if (c < 0x80)
			name[o++] = (char)c;
		else if (c < 0x800)
		{
			name[o++] = (char)(0xC0 | (c >> 6));
			name[o++] = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			name[o++] = (char)(0xE0 | (c >> 12));
			name[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			name[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	name[o] = 0;
	return register_name(name);
}

/* No window exists here, so no handle is valid; the return type is what MainCtrl declares. */
void *PostMessage(void *hWnd, unsigned msg, void *wParam, void *lParam)
{
	(void)hWnd;
	(void)msg;
	(void)wParam;
	(void)lParam;
	fail(ERROR_INVALID_WINDOW_HANDLE);
	return NULL;
}

void *PostMessageA(void *hWnd, unsigned msg, void *wParam, void *lParam)
{
	return PostMessage(hWnd, msg, wParam, lParam);
}

void *PostMessageW(void *hWnd, unsigned msg, void *wParam, void *lParam)
{
	return PostMessage(hWnd, msg, wParam, lParam);
}
