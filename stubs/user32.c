/* Stand-in for Windows' user32.dll: MessageBoxW writes its box to stderr and answers as if OK was clicked. */
#include <iconv.h>
#include <stdio.h>
#include <uchar.h>

/* The launcher passes UTF-16 (CharSet.Unicode); the terminal reads UTF-8. */
static void put(const char16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char out[3 * n + 1], *in = (char *)s, *o = out;
    size_t inleft = 2 * n, outleft = sizeof out;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inleft, &o, &outleft);
    iconv_close(cd);
    fwrite(out, 1, o - out, stderr);
}

int MessageBoxW(void *owner, const char16_t *text, const char16_t *caption, unsigned type)
{
    put(caption);
    fputs(": ", stderr);
    put(text);
    fputc('\n', stderr);
    return 1;
}
