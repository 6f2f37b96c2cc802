/* Stand-in for the licence library (AppProtector.dll / AppProtector64.dll) that the
 * AppProtector wrappers of the add-in and the MSBuild task import. There is no licence
 * service here: every call refuses, so the product runs its own unlicensed paths. */
#include <stdint.h>

enum { enInitError = 6, enLicensekeyNotFound = 1, enOutOfMaintenance = 8,
       enShowDialogError = 12, enWrongChecksum = 13, enErrorReturningData = 16 };

int Initialize(const uint16_t *productName, uint32_t product, const uint16_t *version, const uint16_t *releaseDate)
{ return enInitError; }

int GetLibraryChecksum(uint16_t *checksum)
{ if (checksum) checksum[0] = 0; return enWrongChecksum; }

int ShowLicenseDialog(void)
{ return enShowDialogError; }

int IsLicenseKeyValid(uint32_t product, uint32_t subProduct, const uint16_t *version, const uint16_t *releaseDate)
{ return enLicensekeyNotFound; }

int IsMaintenancePeriod(uint32_t product, uint32_t subProduct, const uint16_t *version)
{ return enOutOfMaintenance; }

/* days of trial left: none */
int IsTrialModePeriod(uint32_t product)
{ return 0; }

int ReadProductData(uint32_t product, uint32_t data, uint16_t *value)
{ if (value) value[0] = 0; return enErrorReturningData; }
