/* Stands in for Windows user32.dll (FindWindow, BringWindowToTop) and the property sheet
   library proplib.dll (ShowProperties) that TreeContextMenu calls; mapped to this library by
   TelraLin.Menus.dll.config. ShowProperties prints the object's path; FindWindow finds none. */
#include <stdio.h>
#include <stdint.h>

/* path is UTF-16 (LPWStr); printed as UTF-8. */
int ShowProperties(const uint16_t *path, void *hInstance)
{
	printf("ShowProperties ");
	for (; path && *path; path++) {
		unsigned c = *path;
		if (c < 0x80) putchar(c);
		else if (c < 0x800) { putchar(0xC0 | c >> 6); putchar(0x80 | (c & 0x3F)); }
		else { putchar(0xE0 | c >> 12); putchar(0x80 | (c >> 6 & 0x3F)); putchar(0x80 | (c & 0x3F)); }
	}
	putchar('\n');
	fflush(stdout);
	return 0;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	return 0;
}

int BringWindowToTop(void *hWnd)
{
	return 0;
}
