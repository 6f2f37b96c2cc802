/* Stand-in for the installer wizard libraries (viGiwNSIS.dll, viGiwInnoSetup.dll), the body of
 * both; viGiwNSIS.c and viGiwInnoSetup.c give the script language. The real ones open windows:
 * the stand-in records each call (on standard output and in <library>.log beside the library)
 * and its wizard writes what the real one would write: with a current script, the script's
 * graphics include beside it and the include line at the script's top; without one, a new
 * script "Setup" in the current folder with its graphics include. It hands back the script's
 * path as an ANSI string the caller frees with BlockFree. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static void record(const char *call)
{
    Dl_info self;
    char log[4096];
    printf("%s: %s\n", LIBRARY, call);
    fflush(stdout);
    if (!dladdr((void *)record, &self) || !self.dli_fname)
        return;
    snprintf(log, sizeof log, "%s", self.dli_fname);
    strcpy(strrchr(log, '.') ? strrchr(log, '.') : log + strlen(log), ".log");
    FILE *file = fopen(log, "a");
    if (file) {
        fprintf(file, "%s\n", call);
        fclose(file);
    }
}

#define CLICK(name) void name(int hwnd) { char call[64]; snprintf(call, sizeof call, #name "(hwnd %d)", hwnd); record(call); }
CLICK(ConfigureClick)
CLICK(RunBitmapCutterClick)
CLICK(ManualClick)
CLICK(WebsiteClick)
CLICK(AboutClick)

static char *read_all(const char *path)
{
    FILE *file = fopen(path, "rb");
    char *text = calloc(1, 1);
    size_t size = 0, n;
    char buffer[4096];
    while (file && (n = fread(buffer, 1, sizeof buffer, file)) > 0) {
        text = realloc(text, size + n + 1);
        memcpy(text + size, buffer, n);
        text[size += n] = 0;
    }
    if (file) fclose(file);
    return text;
}

int WizardClick(int hwnd, char **scriptPath, const char *currentScript)
{
    char path[4096], name[1024], graphics[4096], include[1100], call[8400];
    char *script;
    FILE *file;
    if (currentScript && *currentScript) {
        snprintf(path, sizeof path, "%s", currentScript);
        for (char *c = path; *c; c++) if (*c == '\\') *c = '/';
        script = read_all(path);
    } else {
        if (!getcwd(path, sizeof path - 32)) return 0;
        strcat(path, "/Setup" SCRIPT_EXT);
        script = strdup(NEW_SCRIPT);
    }
    /* the graphics include: the script's name, its extension replaced */
    snprintf(graphics, sizeof graphics - 32, "%s", path);
    char *slash = strrchr(graphics, '/'), *dot = strrchr(graphics, '.');
    if (dot && (!slash || dot > slash)) *dot = 0;
    snprintf(name, sizeof name, "%s", slash ? slash + 1 : graphics);
    strcat(graphics, GRAPHICS_EXT);
    snprintf(include, sizeof include, INCLUDE_LINE, name);

    file = fopen(graphics, "w");
    if (!file) return 0;
    fprintf(file, GRAPHICS, name, name);
    fclose(file);
    if (!strstr(script, include) && (file = fopen(path, "w"))) {
        fprintf(file, "%s%s", include, script);
        fclose(file);
    }
    free(script);
    snprintf(call, sizeof call, "WizardClick(hwnd %d, \"%s\") -> %s", hwnd, currentScript ? currentScript : "", path);
    record(call);
    *scriptPath = strdup(path);
    return 1;
}

void BlockFree(void *block)
{
    free(block);
}
