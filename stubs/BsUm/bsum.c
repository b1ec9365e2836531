/*
 * Stand-in for the native encryption library BsUm.dll, which is not available here.
 * Built with cc as libBsUm.so into the program folder, where FileUtil's DllImport finds it.
 *
 * An own, reversible scheme: each byte is mixed with a position-dependent mask, then written
 * six bits a character from a shuffled 64-character alphabet, with no padding.
 * encrypt writes at most 1.5 x its (UTF-16, so even) input, only printable ASCII with no space
 * or quote; decrypt writes at most its input and stops at the first character that is not in the
 * alphabet.
 */
#include <stdint.h>
#include <string.h>

static const char alphabet[] = "CaiTL5F3yXqBrIzEmxOj2D1woQGusW9nYVMg78_AH6KSNUhbZPdJ0-fRkpc4evtl";

static uint8_t mask(uint32_t i)
{
	return (uint8_t)(0x5A + 31 * i);
}

uint32_t encrypt(const uint8_t *src, uint32_t length, uint8_t *dst)
{
	uint32_t out = 0, bits = 0, acc = 0;
	for (uint32_t i = 0; i < length; i++) {
		acc = (acc << 8) | (uint8_t)(src[i] ^ mask(i));
		bits += 8;
		while (bits >= 6) {
			bits -= 6;
			dst[out++] = (uint8_t)alphabet[(acc >> bits) & 0x3F];
		}
	}
	if (bits > 0)
		dst[out++] = (uint8_t)alphabet[(acc << (6 - bits)) & 0x3F];
	return out;
}

uint32_t decrypt(const uint8_t *src, uint32_t length, uint8_t *dst)
{
	uint32_t out = 0, bits = 0, acc = 0;
	for (uint32_t i = 0; i < length; i++) {
		const char *p = src[i] ? strchr(alphabet, src[i]) : NULL;
		if (p == NULL)
			break;
		acc = (acc << 6) | (uint32_t)(p - alphabet);
		bits += 6;
		if (bits >= 8) {
			bits -= 8;
			dst[out] = (uint8_t)(((acc >> bits) & 0xFF) ^ mask(out));
			out++;
		}
	}
	return out;
}
