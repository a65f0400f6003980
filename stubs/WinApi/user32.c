/*
 * Stand-in for the Windows user32.dll on Linux (built as libuser32.so, loaded by Mono for
 * [DllImport("user32.dll")]). It answers the imports of 008 MainCtrl.PostMessageToSpm:
 *   FindWindow             the suite's main window (class Lanverex52:SpmWClass) exists only when
 *                          SPM_WINDOW_MESSAGES names a file; any other window: 0 (not found)
 *   RegisterWindowMessage  the same id (0xC000..0xFFFF) for the same name, ignoring case
 *   PostMessage            to the suite's window: appends "<message name> <wParam> <lParam>" to
 *                          that file; to any other window: fails with ERROR_INVALID_WINDOW_HANDLE
 * Each is exported under its plain name (MainCtrl's EntryPoint, strings as UTF-8 char*) and
 * with the A (char*) and W (UTF-16) suffixes Mono may probe.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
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

#define SPM_CLASS "Lanverex52:SpmWClass"
#define SPM_WINDOW ((void *)0x5350) /* the suite window's handle: any value but 0 */

static void *spm_window(int is_spm_class)
{
	return is_spm_class && getenv("SPM_WINDOW_MESSAGES") ? SPM_WINDOW : NULL;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	(void)lpWindowName;
	return spm_window(lpClassName != NULL && strcmp(lpClassName, SPM_CLASS) == 0);
}

void *FindWindowA(const char *lpClassName, const char *lpWindowName)
{
	return FindWindow(lpClassName, lpWindowName);
}

void *FindWindowW(const WCHAR *lpClassName, const WCHAR *lpWindowName)
{
	size_t i = 0;

	(void)lpWindowName;
	while (lpClassName != NULL && lpClassName[i] != 0 && lpClassName[i] == (unsigned char)SPM_CLASS[i])
		i++;
	return spm_window(lpClassName != NULL && i == sizeof SPM_CLASS - 1 && lpClassName[i] == 0);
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

/* Only the suite's window exists, and only while its file can be opened; the return type is what
 * MainCtrl declares. A message that was not registered is written as its number. */
void *PostMessage(void *hWnd, unsigned msg, void *wParam, void *lParam)
{
	const char *path = getenv("SPM_WINDOW_MESSAGES");
	FILE *file;

	if (hWnd != SPM_WINDOW || path == NULL || (file = fopen(path, "a")) == NULL)
	{
		fail(ERROR_INVALID_WINDOW_HANDLE);
		return NULL;
	}
	pthread_mutex_lock(&names_lock);
	if (msg >= 0xC000 && msg - 0xC000 < name_count)
		fputs(names[msg - 0xC000], file);
	else
		fprintf(file, "%u", msg);
	pthread_mutex_unlock(&names_lock);
	fprintf(file, " %ld %ld\n", (long)(intptr_t)wParam, (long)(intptr_t)lParam);
	fclose(file);
	return (void *)1;
}

void *PostMessageA(void *hWnd, unsigned msg, void *wParam, void *lParam)
{
	return PostMessage(hWnd, msg, wParam, lParam);
}

void *PostMessageW(void *hWnd, unsigned msg, void *wParam, void *lParam)
{
	return PostMessage(hWnd, msg, wParam, lParam);
}
