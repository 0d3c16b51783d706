/* Stand-in for License.dll, the maker's native licence library wrapped by
 * FENSAREX.License.FENSAREXLic (002_part). Exports every function FENSAREXLic
 * imports, with the signatures of its DllImports, and refuses every key:
 * the maker's key check is not known, so no key string loads.
 * LoadKeyString answers by the shape of the key (the stand-in's own choice):
 * 1 not base64, 3 length other than 31, 2 version below 2, 6 version above 5
 * (the version is the value of the first base64 digit), 4 (checksum) for the rest.
 * It never answers 0 or 5, the codes FENSAREXLic takes for a loaded key. */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef struct { unsigned char data[24]; } CLicense; /* FENSAREXLic reads the key id from its first two bytes */

static const char B64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static int digit(char c)
{
	const char *p = c ? strchr(B64, c) : NULL;
	return p ? (int)(p - B64) : -1;
}

CLicense *mkLicense(void) { return calloc(1, sizeof(CLicense)); }
void DeleteLicense(CLicense *This) { free(This); }

unsigned char KeyStringVersion(const char *Key)
{
	int v = Key ? digit(Key[0]) : -1;
	return v < 0 ? 0 : (unsigned char)v;
}

int LoadKeyString(CLicense *This, const char *Key)
{
	size_t i, n = Key ? strlen(Key) : 0;
	if (n == 0) return 1;
	for (i = 0; i < n; i++)
		if (digit(Key[i]) < 0 && Key[i] != '=') return 1;
	if (n != 31) return 3;
	if (KeyStringVersion(Key) < 2) return 2;
	if (KeyStringVersion(Key) > 5) return 6;
	return 4;
}

/* No key is loaded: no scope matches, no version, the licence counts as expired. */
unsigned char CheckScopeHash(CLicense *This, const uint16_t *Scope) { return 0; }
unsigned char KeyVersion(CLicense *This) { return 0; }
int DaysToExpiration(CLicense *This) { return -1; }
int MaxDaysToExpiration(void) { return 0; }
unsigned char HashOf(const uint16_t *ScopeString) { return 0; }
void SetExpirationDate(CLicense *This, unsigned int Year, unsigned int Month, unsigned int Day) { }
