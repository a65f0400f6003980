/*
 * Stand-in for the Windows kernel32.dll on Linux (built as libkernel32.so, loaded by Mono for
 * [DllImport("kernel32.dll")]). It answers only the imports the program reaches:
 *   GetLastError      009 ErrorHandling.GetLastError
 *   MoveFileExW       009 FileManagement.MoveFileExW      (005 UriInfo.CopyMove)
 *   CreateDirectoryW  009 DirectoryManagement.CreateDirectoryW (005 UriInfo.CopyMove)
 * Paths arrive as UTF-16 with a "\\?\" prefix and backslashes; they are turned into Linux paths
 * and the real rename/mkdir is done. Failures set the Win32 error code that GetLastError returns
 * and also leave it in errno, which Mono stores for Marshal.GetLastWin32Error when the import is
 * declared with SetLastError = true.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <unistd.h>

#define ERROR_SUCCESS             0
#define ERROR_FILE_NOT_FOUND      2
#define ERROR_PATH_NOT_FOUND      3
#define ERROR_ACCESS_DENIED       5
#define ERROR_NOT_ENOUGH_MEMORY   8
#define ERROR_NOT_SAME_DEVICE     17
#define ERROR_GEN_FAILURE         31
#define ERROR_SHARING_VIOLATION   32
#define ERROR_FILE_EXISTS         80
#define ERROR_INVALID_PARAMETER   87
#define ERROR_DISK_FULL           112
#define ERROR_DIR_NOT_EMPTY       145
#define ERROR_ALREADY_EXISTS      183
#define ERROR_FILENAME_EXCED_RANGE 206

#define MOVEFILE_REPLACE_EXISTING   0x1
#define MOVEFILE_COPY_ALLOWED       0x2
#define MOVEFILE_DELAY_UNTIL_REBOOT 0x4

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

static __thread DWORD last_error;

static BOOL fail(DWORD code)
{
	last_error = code;
	errno = (int)code;
	return 0;
}

static BOOL succeed(void)
{
	last_error = ERROR_SUCCESS;
	errno = 0;
	return 1;
}

DWORD GetLastError(void)
{
	return last_error;
}

/* errno of a failed call on an existing-path operation -> Win32 code */
static DWORD win32_from_errno(int e)
{
	switch (e)
	{
	case ENOENT:
	case ENOTDIR:      return ERROR_PATH_NOT_FOUND;
	case EEXIST:       return ERROR_ALREADY_EXISTS;
	case EACCES:
	case EPERM:
	case EROFS:
	case EISDIR:       return ERROR_ACCESS_DENIED;
	case EBUSY:        return ERROR_SHARING_VIOLATION;
	case EXDEV:        return ERROR_NOT_SAME_DEVICE;
	case ENOTEMPTY:    return ERROR_DIR_NOT_EMPTY;
	case ENAMETOOLONG: return ERROR_FILENAME_EXCED_RANGE;
	case ENOSPC:
	case EDQUOT:       return ERROR_DISK_FULL;
	case ENOMEM:       return ERROR_NOT_ENOUGH_MEMORY;
	case EINVAL:       return ERROR_INVALID_PARAMETER;
	default:           return ERROR_GEN_FAILURE;
	}
}

/*
 * UTF-16 Windows path -> malloc'ed UTF-8 Linux path: drops a "\\?\" prefix, turns backslashes
 * into slashes. NULL for a NULL or empty path or an unpaired surrogate.
 */
static char *linux_path(const WCHAR *w)
{
	size_t n = 0, i, o = 0;
	char *s;

	if (w == NULL || w[0] == 0)
		return NULL;
	if (w[0] == '\\' && w[1] == '\\' && w[2] == '?' && w[3] == '\\')
		w += 4;
	while (w[n])
		n++;
	s = malloc(n * 3 + 1);
	if (s == NULL)
		return NULL;
	for (i = 0; i < n; i++)
	{
		uint32_t c = w[i];
		if (c >= 0xD800 && c <= 0xDBFF && w[i + 1] >= 0xDC00 && w[i + 1] <= 0xDFFF)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		else if (c >= 0xD800 && c <= 0xDFFF)
		{
			free(s);
			return NULL;
		}
		if (c == '\\')
			c = '/';
		if (c < 0x80)
			s[o++] = (char)c;
		else if (c < 0x800)
		{
			s[o++] = (char)(0xC0 | (c >> 6));
			s[o++] = (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			s[o++] = (char)(0xE0 | (c >> 12));
			s[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			s[o++] = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			s[o++] = (char)(0xF0 | (c >> 18));
			s[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
			s[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			s[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	/* a trailing separator names the same entry ("C:\a\" is "C:\a"), except the root */
	while (o > 1 && s[o - 1] == '/')
		o--;
	s[o] = 0;
	return s;
}

/* Whether the folder holding path exists (decides FILE_NOT_FOUND vs PATH_NOT_FOUND). */
static int parent_exists(const char *path)
{
	struct stat st;
	const char *slash = strrchr(path, '/');
	char *parent;
	int r;

	if (slash == NULL)
		return 1;
	if (slash == path)
		return 1;
	parent = strndup(path, (size_t)(slash - path));
	if (parent == NULL)
		return 0;
	r = stat(parent, &st) == 0 && S_ISDIR(st.st_mode);
	free(parent);
	return r;
}

/* CopyFile + DeleteFile of MoveFileEx with MOVEFILE_COPY_ALLOWED, for a regular file. */
static DWORD copy_then_delete(const char *src, const char *dst, const struct stat *sst)
{
	char buf[65536];
	ssize_t r;
	int in, out;
	DWORD code = ERROR_SUCCESS;
	struct timespec times[2];

	in = open(src, O_RDONLY);
	if (in < 0)
		return win32_from_errno(errno);
	out = open(dst, O_WRONLY | O_CREAT | O_TRUNC, sst->st_mode & 07777);
	if (out < 0)
	{
		code = win32_from_errno(errno);
		close(in);
		return code;
	}
	while ((r = read(in, buf, sizeof buf)) != 0)
	{
		char *p = buf;
		if (r < 0)
		{
			if (errno == EINTR)
				continue;
			code = win32_from_errno(errno);
			break;
		}
		while (r > 0)
		{
			ssize_t w = write(out, p, (size_t)r);
			if (w < 0)
			{
				if (errno == EINTR)
					continue;
				code = win32_from_errno(errno);
				break;
			}
			p += w;
			r -= w;
		}
		if (code != ERROR_SUCCESS)
			break;
	}
	close(in);
	if (close(out) != 0 && code == ERROR_SUCCESS)
		code = win32_from_errno(errno);
	if (code != ERROR_SUCCESS)
	{
		unlink(dst);
		return code;
	}
	times[0] = sst->st_atim;
	times[1] = sst->st_mtim;
	utimensat(AT_FDCWD, dst, times, 0);
	/* As on Windows: a source that cannot be deleted stays, and the move still succeeds. */
	unlink(src);
	return ERROR_SUCCESS;
}

BOOL MoveFileExW(const WCHAR *lpExistingFileName, const WCHAR *lpNewFileName, DWORD dwFlags)
{
	struct stat sst, dst_st;
	char *src, *dst;
	DWORD code = ERROR_SUCCESS;

	if (lpNewFileName == NULL || (dwFlags & MOVEFILE_DELAY_UNTIL_REBOOT))
		return fail(ERROR_INVALID_PARAMETER); /* no reboot-time moves here */
	src = linux_path(lpExistingFileName);
	dst = linux_path(lpNewFileName);
	if (src == NULL || dst == NULL)
	{
		free(src);
		free(dst);
		return fail(ERROR_INVALID_PARAMETER);
	}

	if (lstat(src, &sst) != 0)
		code = errno == ENOENT ? (parent_exists(src) ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND) : win32_from_errno(errno);
	else if (lstat(dst, &dst_st) == 0 && !(dst_st.st_dev == sst.st_dev && dst_st.st_ino == sst.st_ino))
	{
		/* An existing target: refused unless replacing, and a folder is never replaced. */
		if (!(dwFlags & MOVEFILE_REPLACE_EXISTING))
			code = ERROR_ALREADY_EXISTS;
		else if (S_ISDIR(sst.st_mode) || S_ISDIR(dst_st.st_mode))
			code = ERROR_ACCESS_DENIED;
	}
	else if (!parent_exists(dst))
		code = ERROR_PATH_NOT_FOUND;

	if (code == ERROR_SUCCESS && rename(src, dst) != 0)
	{
		if (errno != EXDEV)
			code = win32_from_errno(errno);
		else if (!(dwFlags & MOVEFILE_COPY_ALLOWED) || !S_ISREG(sst.st_mode))
			code = ERROR_NOT_SAME_DEVICE; /* folders never move across volumes */
		else
			code = copy_then_delete(src, dst, &sst);
	}
	free(src);
	free(dst);
	return code == ERROR_SUCCESS ? succeed() : fail(code);
}

BOOL CreateDirectoryW(const WCHAR *lpPathName, void *lpSecurityAttributes)
{
	char *path = linux_path(lpPathName);
	DWORD code = ERROR_SUCCESS;

	(void)lpSecurityAttributes; /* default security: the process umask applies */
	if (path == NULL)
		return fail(ERROR_PATH_NOT_FOUND);
	if (mkdir(path, 0777) != 0)
		code = win32_from_errno(errno);
	free(path);
	return code == ERROR_SUCCESS ? succeed() : fail(code);
}
