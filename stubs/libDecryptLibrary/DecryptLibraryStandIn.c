/* Stand-in for libDecryptLibrary64.dll, the spectral-database vendor's native decrypting and
 * licence-checking library, which can't be had here. It grants no licence and decrypts nothing:
 * Check4Decryption answers as for a file that needs no decryption (AF_OK) and allows no parts.
 * Built by 001's project (gcc) and reached through ObveVel.libDecryptLibraryNet.dll.config. */
#include <string.h>

#define AF_OK 0

int Init(const char *config) { (void)config; return AF_OK; }

int Check4Decryption(const char *filename, int *cryptHandle, int *days, long long *partsAllowed)
{
  (void)filename;
  *cryptHandle = 0;
  *days = 0;
  *partsAllowed = 0;
  return AF_OK;
}

int DecryptBuffer(unsigned char *buffer, int bufferOffset, int dataLength, long long fileOffset, int cryptHandle)
{
  (void)buffer; (void)bufferOffset; (void)dataLength; (void)fileOffset; (void)cryptHandle;
  return 0;
}

int DecryptBuffer2(unsigned char *buffer, int dataLength, const char *section, int id, int cryptHandle)
{
  (void)buffer; (void)dataLength; (void)section; (void)id; (void)cryptHandle;
  return 0;
}

void FinishDecryption(int cryptHandle) { (void)cryptHandle; }

void GetError(char *text, int length)
{
  if (length > 0)
    strncpy(text, "no decryption library", (size_t)length - 1), text[length - 1] = 0;
}
