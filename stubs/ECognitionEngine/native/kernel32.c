/*
 * Stand-in for the three Windows kernel32 calls with which Brimeto.eCognition.Engine loads the
 * engine (SetDllDirectoryW, LoadLibraryExW, FreeLibrary), so that its start-up runs on Linux.
 * Paths arrive as UTF-16; LoadLibraryExW loads the named library with dlopen.
 */
#include <dlfcn.h>
#include <stddef.h>
#include <sys/stat.h>

static void to_utf8(const unsigned short *text, char *buffer, size_t size)
{
    size_t n = 0;
    for (; text && *text && n + 4 < size; ++text) {
        unsigned c = *text;
        if (c < 0x80) buffer[n++] = (char)c;
        else if (c < 0x800) { buffer[n++] = (char)(0xC0 | (c >> 6)); buffer[n++] = (char)(0x80 | (c & 0x3F)); }
        else { buffer[n++] = (char)(0xE0 | (c >> 12)); buffer[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); buffer[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    buffer[n] = 0;
}

/* nonzero on success: a null path restores the default search, any other path must be a folder */
int SetDllDirectoryW(const unsigned short *path)
{
    char buffer[4096];
    struct stat st;
    if (path == NULL) return 1;
    to_utf8(path, buffer, sizeof buffer);
    return stat(buffer, &st) == 0 && S_ISDIR(st.st_mode);
}

void *LoadLibraryExW(const unsigned short *fileName, void *file, unsigned flags)
{
    char buffer[4096];
    (void)file; (void)flags;
    to_utf8(fileName, buffer, sizeof buffer);
    return dlopen(buffer, RTLD_NOW | RTLD_LOCAL);
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}
