/* Stand-in for the kernel32.dll functions the product imports (SetDllDirectory, LoadLibrary,
 * GetProcAddress, FreeLibrary), over dlopen/dlsym. SetDllDirectory keeps the folder that
 * LoadLibrary then searches for a bare library name, as on Windows. Backslashes in paths
 * are taken as separators. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static char dll_directory[4096];

static void to_unix(char *path)
{
    for (; *path; path++)
        if (*path == '\\') *path = '/';
}

static void set_directory(const char *utf8)
{
    snprintf(dll_directory, sizeof dll_directory, "%s", utf8 ? utf8 : "");
    to_unix(dll_directory);
}

/* CharSet.Unicode: UTF-16 */
int SetDllDirectoryW(const uint16_t *path)
{
    char utf8[4096];
    size_t n = 0;
    for (; path && *path && n + 4 < sizeof utf8; path++) {
        uint32_t c = *path;
        if (c < 0x80) utf8[n++] = (char)c;
        else if (c < 0x800) { utf8[n++] = (char)(0xC0 | c >> 6); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
        else { utf8[n++] = (char)(0xE0 | c >> 12); utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F)); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    utf8[n] = 0;
    set_directory(path ? utf8 : NULL);
    return 1;
}

/* CharSet.Auto / Ansi: UTF-8 under Mono */
int SetDllDirectoryA(const char *path)
{
    set_directory(path);
    return 1;
}

void *LoadLibrary(const char *name)
{
    char path[4096];
    if (!name) return NULL;
    snprintf(path, sizeof path, "%s", name);
    to_unix(path);
    if (!strchr(path, '/') && dll_directory[0]) {
        size_t len = strlen(dll_directory);
        snprintf(path, sizeof path, "%s%s%s", dll_directory, dll_directory[len - 1] == '/' ? "" : "/", name);
    }
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *procedureName)
{
    return module ? dlsym(module, procedureName) : NULL;
}

int FreeLibrary(void *module)
{
    return module ? dlclose(module) == 0 : 0;
}
