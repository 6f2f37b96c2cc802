/* Stand-in for the HTML Help control (hhctrl.ocx), Windows' viewer of .chm help files. The real
 * one opens the help window; the stand-in records each HtmlHelpW call (the help file, the
 * command and, for HH_KEYWORD_LOOKUP, the keywords of its HH_AKLINK) on standard output and in
 * libhhctrl.log beside the library, and returns no window. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define HH_KEYWORD_LOOKUP 0x000D

typedef struct {
    int cbStruct;
    int fReserved;
    const uint16_t *pszKeywords, *pszUrl, *pszMsgText, *pszMsgTitle, *pszWindow;
    int fIndexOnFail;
} HH_AKLINK;

/* UTF-16 to UTF-8 */
static void utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; text && *text && n + 4 < size; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

void *HtmlHelpW(void *hwndCaller, const uint16_t *pszFile, unsigned int uCommand, uintptr_t dwData)
{
    char file[4096], keywords[4096] = "", call[8400], log[4096];
    Dl_info self;
    utf8(pszFile, file, sizeof file);
    if (uCommand == HH_KEYWORD_LOOKUP && dwData)
        utf8(((const HH_AKLINK *)dwData)->pszKeywords, keywords, sizeof keywords);
    snprintf(call, sizeof call, "HtmlHelp(%s, command 0x%x, keywords '%s')", file, uCommand, keywords);
    printf("hhctrl.ocx: %s\n", call);
    fflush(stdout);
    if (dladdr((void *)HtmlHelpW, &self) && self.dli_fname) {
        snprintf(log, sizeof log - 8, "%s", self.dli_fname);
        strcpy(strrchr(log, '.') ? strrchr(log, '.') : log + strlen(log), ".log");
        FILE *out = fopen(log, "a");
        if (out) {
            fprintf(out, "%s\n", call);
            fclose(out);
        }
    }
    return NULL;
}
