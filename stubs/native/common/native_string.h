/* Stand-in for the engine's native string objects (MoreMarshal): shared by every native stand-in that hands them out.
   A handle points at the NUL-terminated UTF-8 text of a malloc'd block whose byte count is stored just before it,
   so the handle is also a plain char* for callers that read it directly. */
#ifndef NATIVE_STRING_H
#define NATIVE_STRING_H
#include <stdlib.h>
#include <string.h>

static inline char *native_string_create_n(const char *s, size_t n) {
	size_t *block = (size_t *)malloc(sizeof(size_t) + n + 1);
	char *text = (char *)(block + 1);
	*block = n;
	if (n) memcpy(text, s, n);
	text[n] = 0;
	return text;
}
static inline char *native_string_create(const char *s) { return native_string_create_n(s ? s : "", s ? strlen(s) : 0); }
static inline const char *native_string_text(const char *h) { return h; }
static inline int native_string_byte_count(const char *h) { return h ? (int)((const size_t *)h)[-1] : 0; }
static inline void native_string_destroy(char *h) { if (h) free((size_t *)h - 1); }
#endif
