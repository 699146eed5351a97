/*
 * Stand-in for the one Windows kernel32 entry point that part 011 imports, SetDllDirectory. On
 * this system native libraries are found beside the plug-in assembly without a search path, so it
 * only accepts an existing directory, as the Windows call does.
 */
#include <sys/stat.h>

int SetDllDirectory(const char *path)
{
    struct stat st;
    return path != 0 && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}
