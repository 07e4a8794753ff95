/*
 * Stand-in for coredll.dll, the system library of the Windows Mobile device, built as
 * libcoredll.so so that Mono finds it for [DllImport("coredll.dll")]. It holds only the six
 * functions Welriro.Util calls. Under Mono an HDC from Graphics.GetHdc is libgdiplus' graphics
 * pointer and Font.ToHfont gives libgdiplus' font pointer, so text is measured by libgdiplus.
 * Mono passes strings as UTF-8.
 */
#include <math.h>
#include <stdlib.h>
#include <stdio.h>
#include <string.h>
#include <sys/utsname.h>

#define SPI_GETOEMINFO 0x102
#define DT_WORDBREAK 0x10
#define DT_CALCRECT 0x400
#define PixelFormat32bppARGB 0x26200A
#define UnitPoint 3

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { float x, y, width, height; } RectF;

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipGetImageGraphicsContext(void *image, void **graphics);
int GdipGetGenericFontFamilySansSerif(void **family);
int GdipCreateFont(void *family, float size, int style, int unit, void **font);
int GdipMeasureString(void *graphics, const unsigned short *text, int length, void *font,
	const RectF *layout, void *format, RectF *box, int *fitted, int *lines);

/* The font last selected into a DC; NULL until one is. */
static void *selected_font;

/* Writes the machine's system and hardware names, as uname reports them, into the buffer. */
int SystemParametersInfo(unsigned int action, unsigned int size, char *buffer, unsigned int winIni)
{
	struct utsname u;
	if (action != SPI_GETOEMINFO || uname(&u) != 0)
		return 0;
	snprintf(buffer, size, "%s %s", u.sysname, u.machine);
	return 1;
}

/* One graphics on a 1x1 bitmap serves as every window's DC: it only measures. */
void *GetDC(void *hwnd)
{
	static void *graphics;
	void *bitmap;
	if (graphics == NULL && GdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &bitmap) == 0)
		GdipGetImageGraphicsContext(bitmap, &graphics);
	return graphics;
}

/* The one DC lives as long as the process, so there is nothing to free. */
int ReleaseDC(void *hwnd, void *hdc)
{
	return hdc != NULL;
}

/* A font handle from Font.ToHfont under Mono is the Font's own libgdiplus font, which the Font
 * frees; the stand-in makes no objects of its own. */
int DeleteObject(void *object)
{
	return object != NULL;
}

void *SelectObject(void *hdc, void *object)
{
	void *previous = selected_font;
	selected_font = object;
	return previous;
}

/* Decodes UTF-8 into UTF-16; returns the count of UTF-16 units. */
static int utf16(const char *s, unsigned short *out)
{
	const unsigned char *p = (const unsigned char *) s;
	int n = 0;
	while (*p) {
		unsigned int c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		for (; more && (*p & 0xC0) == 0x80; more--)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			out[n++] = 0xD800 | ((c - 0x10000) >> 10);
			c = 0xDC00 | ((c - 0x10000) & 0x3FF);
		}
		out[n++] = c;
	}
	return n;
}

/* Measures the text in the selected font, wrapping at the rect's width under DT_WORDBREAK;
 * DT_CALCRECT moves the rect's right and bottom to fit it. Returns the text's height. */
int DrawText(void *hdc, const char *text, int count, RECT *rect, int format)
{
	static void *default_font;
	unsigned short *wide = malloc((strlen(text) + 1) * sizeof(unsigned short));
	int length = utf16(text, wide);
	RectF layout = { rect->left, rect->top, (format & DT_WORDBREAK) ? rect->right - rect->left : 0, 0 };
	RectF box = { 0, 0, 0, 0 };
	void *font = selected_font, *family;
	if (font == NULL) {
		if (default_font == NULL && GdipGetGenericFontFamilySansSerif(&family) == 0)
			GdipCreateFont(family, 9, 0, UnitPoint, &default_font);
		font = default_font;
	}
	if (count >= 0 && count < length)
		length = count;
	GdipMeasureString(hdc, wide, length, font, &layout, NULL, &box, NULL, NULL);
	free(wide);
	if (format & DT_CALCRECT) {
		rect->right = rect->left + (int) ceilf(box.width);
		rect->bottom = rect->top + (int) ceilf(box.height);
	}
	return (int) ceilf(box.height);
}
