/* Stand-in for the Inno Setup command-line compiler (ISCC.exe), which is not to be had here.
 * "ISCC script.iss [/O<dir>] [/F<name>] [/D<name>[=<value>]] ...": it reads the script the way
 * ISCC's preprocessor and parser do for the parts below, answers in ISCC's output form and
 * writes the setup file (the preprocessed script) as <OutputDir>/<OutputBaseFilename>.exe,
 * [Setup] OutputDir / OutputBaseFilename or /O /F, relative to the script's folder.
 * Preprocessor: #include "file", #define NAME [value], #ifdef / #ifndef / #else / #endif and
 * {#NAME}; a missing include file, an unknown directive or section is an error on its line
 * ("Error on line N in FILE: message" and "Compile aborted." on stderr, exit code 2).
 * It is a native program, as ISCC is, so that the process is named ISCC. Backslashes in the
 * paths it is given are taken as separators. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static const char *sections[] = { "Setup", "Files", "Code", "Types", "Languages", "Messages",
    "CustomMessages", "Components", "Tasks", "Dirs", "Icons", "INI", "InstallDelete",
    "LangOptions", "Registry", "Run", "UninstallDelete", "UninstallRun", NULL };

static char *names[256], *values[256];
static int symbols;
static char section[64];
static char output_dir[4096] = "Output", base_name[1024] = "mysetup";
static int output_dir_given, base_name_given;
static char *compiled;
static size_t compiled_length;

static void to_unix(char *path)
{
    for (; *path; path++)
        if (*path == '\\') *path = '/';
}

static char *trim(char *text)
{
    char *end;
    while (*text == ' ' || *text == '\t') text++;
    end = text + strlen(text);
    while (end > text && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n')) *--end = 0;
    return text;
}

static void define(const char *name, const char *value)
{
    if (symbols < 256) {
        names[symbols] = strdup(name);
        values[symbols++] = strdup(value);
    }
}

static const char *lookup(const char *name, size_t length)
{
    int i;
    for (i = symbols - 1; i >= 0; i--)
        if (strlen(names[i]) == length && strncasecmp(names[i], name, length) == 0)
            return values[i];
    return NULL;
}

static void fail(const char *file, int line, const char *format, ...)
{
    va_list args;
    fprintf(stderr, "Error on line %d in %s: ", line, file);
    va_start(args, format);
    vfprintf(stderr, format, args);
    va_end(args);
    fprintf(stderr, "\nCompile aborted.\n");
    exit(2);
}

/* {#NAME} to the symbol's value */
static void expand(const char *file, int line, const char *in, char *out, size_t size)
{
    size_t n = 0;
    while (*in && n + 1 < size) {
        const char *end = strncmp(in, "{#", 2) == 0 ? strchr(in, '}') : NULL;
        if (end) {
            const char *value = lookup(in + 2, end - in - 2);
            if (!value)
                fail(file, line, "[ISPP] Undeclared identifier: \"%.*s\".", (int)(end - in - 2), in + 2);
            n += snprintf(out + n, size - n, "%s", value);
            in = end + 1;
        } else
            out[n++] = *in++;
    }
    out[n < size ? n : size - 1] = 0;
}

static void compile(const char *file)
{
    char path[4096], text[8192], line[8192], *p;
    int number = 0, depth = 0, skipping = 0, skip_depth = 0;
    FILE *script;

    snprintf(path, sizeof path, "%s", file);
    to_unix(path);
    script = fopen(path, "r");
    while (script && fgets(text, sizeof text, script)) {
        number++;
        p = trim(text);
        if (*p == '#') {
            char *directive = strtok(p + 1, " \t"), *argument = strtok(NULL, "");
            directive = directive ? directive : "";
            argument = argument ? trim(argument) : "";
            if (strcmp(directive, "ifdef") == 0 || strcmp(directive, "ifndef") == 0) {
                depth++;
                if (!skipping && (lookup(argument, strlen(argument)) != NULL) != (directive[2] == 'd')) {
                    skipping = 1;
                    skip_depth = depth;
                }
            } else if (strcmp(directive, "else") == 0) {
                if (!skipping || skip_depth == depth) {
                    skipping = !skipping;
                    skip_depth = depth;
                }
            } else if (strcmp(directive, "endif") == 0) {
                if (skipping && skip_depth == depth)
                    skipping = 0;
                depth--;
            } else if (skipping)
                continue;
            else if (strcmp(directive, "define") == 0) {
                char *name = strtok(argument, " \t="), *value = strtok(NULL, "");
                value = value ? trim(value) : "";
                if (*value == '=') value = trim(value + 1);
                if (*value == '"' && value[strlen(value) - 1] == '"' && strlen(value) > 1) {
                    value[strlen(value) - 1] = 0;
                    value++;
                }
                define(name, value);
            } else if (strcmp(directive, "include") == 0) {
                char include[4096], *slash;
                if (*argument == '"' && strlen(argument) > 1) {
                    argument[strlen(argument) - 1] = 0;
                    argument++;
                }
                to_unix(argument);
                snprintf(include, sizeof include, "%s", path);
                slash = strrchr(include, '/');
                if (*argument == '/')
                    snprintf(include, sizeof include, "%s", argument);
                else
                    snprintf(slash ? slash + 1 : include, sizeof include - (slash ? slash + 1 - include : 0), "%s", argument);
                if (access(include, R_OK) != 0)
                    fail(file, number, "[ISPP] Couldn't open include file \"%s\".", include);
                compile(include);
            } else
                fail(file, number, "[ISPP] Unknown preprocessor directive \"%s\".", directive);
            continue;
        }
        if (skipping)
            continue;
        expand(file, number, p, line, sizeof line);
        p = line;
        if (*p == '[' && p[strlen(p) - 1] == ']') {
            int i;
            p[strlen(p) - 1] = 0;
            for (i = 0; sections[i] && strcasecmp(sections[i], p + 1) != 0; i++)
                ;
            if (!sections[i])
                fail(file, number, "Unrecognized section name \"%s\".", p + 1);
            snprintf(section, sizeof section, "%s", sections[i]);
            p[strlen(p)] = ']';
        } else if (*p && *p != ';' && strcmp(section, "Code") != 0) {
            if (!*section)
                fail(file, number, "Text is not inside a section.");
            printf("Parsing [%s] section, line %d\n", section, number);
            if (strcmp(section, "Setup") == 0 && strchr(p, '=')) {
                char *value = trim(strchr(p, '=') + 1), name[256];
                snprintf(name, sizeof name, "%.*s", (int)(strchr(p, '=') - p), p);
                if (strcasecmp(trim(name), "OutputDir") == 0 && !output_dir_given)
                    snprintf(output_dir, sizeof output_dir, "%s", value);
                if (strcasecmp(trim(name), "OutputBaseFilename") == 0 && !base_name_given)
                    snprintf(base_name, sizeof base_name, "%s", value);
            }
        }
        compiled = realloc(compiled, compiled_length + strlen(line) + 2);
        compiled_length += sprintf(compiled + compiled_length, "%s\n", line);
    }
    if (script)
        fclose(script);
}

/* mkdir -p */
static void make_directories(char *path)
{
    char *slash;
    for (slash = strchr(path + 1, '/'); slash; slash = strchr(slash + 1, '/')) {
        *slash = 0;
        mkdir(path, 0777);
        *slash = '/';
    }
    mkdir(path, 0777);
}

int main(int argc, char **argv)
{
    const char *script = NULL;
    char path[4096], folder[4096], full[4096], setup[8192], *slash;
    /* a line at a time, as a console program's output, so that progress and errors keep their order */
    setvbuf(stdout, NULL, _IOLBF, 0);
    struct stat info;
    clock_t start = clock();
    FILE *out;
    int i;

    for (i = 1; i < argc; i++) {
        if (argv[i][0] == '/' && argv[i][1] == 'O') {
            snprintf(output_dir, sizeof output_dir, "%s", argv[i] + 2);
            output_dir_given = 1;
        } else if (argv[i][0] == '/' && argv[i][1] == 'F') {
            snprintf(base_name, sizeof base_name, "%s", argv[i] + 2);
            base_name_given = 1;
        } else if (argv[i][0] == '/' && argv[i][1] == 'D') {
            char *equals = strchr(argv[i], '=');
            if (equals) *equals = 0;
            define(argv[i] + 2, equals ? equals + 1 : "");
        } else if (argv[i][0] == '/' && strchr("$PIJSQ{}", argv[i][1]) && argv[i][1]) {
            /* other switches of ISCC: taken, no part of this stand-in */
        } else if (script) {
            fprintf(stderr, "Script file name specified more than once.\n");
            return 1;
        } else
            script = argv[i];
    }

    printf("Inno Setup 6 Command-Line Compiler (stand-in)\n");
    printf("Compiler engine version: Inno Setup 6.2.2\n\n");
    if (!script) {
        fprintf(stderr, "Usage: iscc [options] scriptfile.iss\n");
        return 1;
    }
    snprintf(path, sizeof path, "%s", script);
    to_unix(path);
    if (stat(path, &info) != 0) {
        fprintf(stderr, "Script file \"%s\" does not exist.\n", script);
        return 1;
    }
    printf("Preprocessing\n");
    compile(script);

    snprintf(folder, sizeof folder, "%s", path);
    slash = strrchr(folder, '/');
    to_unix(output_dir);
    if (output_dir[0] == '/')
        snprintf(folder, sizeof folder, "%s", output_dir);
    else
        snprintf(slash ? slash + 1 : folder, sizeof folder - (slash ? slash + 1 - folder : 0), "%s", output_dir);
    make_directories(folder);
    snprintf(setup, sizeof setup, "%s/%s.exe", realpath(folder, full) ? full : folder, base_name);
    out = fopen(setup, "w");
    if (!out) {
        fprintf(stderr, "Error: Could not create the setup file \"%s\".\nCompile aborted.\n", setup);
        return 2;
    }
    fwrite(compiled, 1, compiled_length, out);
    fclose(out);
    printf("\nSuccessful compile (%.3f sec). Resulting Setup program filename is:\n%s\n",
           (double)(clock() - start) / CLOCKS_PER_SEC, setup);
    return 0;
}
