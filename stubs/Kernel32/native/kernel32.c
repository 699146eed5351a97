/*
 * Stand-in for the Windows kernel32 calls that the project imports, one library for all of them:
 * SetDllDirectory (part 011, before the TZF_API_x64 library loads) and SetDllDirectoryW,
 * LoadLibraryExW and FreeLibrary (Brimeto.eCognition.Engine, to load the engine), so that both
 * run on Linux. Paths of the W calls arrive as UTF-16; LoadLibraryExW loads the named library
 * with dlopen.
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

static int is_directory(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* On this system native libraries are found beside the plug-in assembly without a search path,
   so it only accepts an existing directory, as the Windows call does. */
int SetDllDirectory(const char *path)
{
    return path != NULL && is_directory(path);
}

/* nonzero on success: a null path restores the default search, any other path must be a folder */
int SetDllDirectoryW(const unsigned short *path)
{
    char buffer[4096];
    if (path == NULL) return 1;
    to_utf8(path, buffer, sizeof buffer);
    return is_directory(buffer);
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
