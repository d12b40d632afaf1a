/* Stands in for the Windows Installer calls (msi.dll) that the diagnostic tool (018) imports:
 * MsiEnumRelatedProducts, MsiGetProductInfoW, MsiEnumPatchesExW and MsiGetPatchInfoExW.
 * The installed products are files in the folder named by the environment variable
 * EVVOTIA_MSI_DIR: each file is named by its product code and holds "Property=Value" lines, among
 * them UpgradeCode, InstallLocation and VersionString. No patches are ever installed. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_UNKNOWN_PATCH 1647

/* Copies the value of the property from the product's file into value; returns 0 if absent. */
static int property(const char *product, const char *name, char *value, size_t size)
{
    const char *dir = getenv("EVVOTIA_MSI_DIR");
    char path[4096], line[4096];
    if (!dir)
        return 0;
    snprintf(path, sizeof path, "%s/%s", dir, product);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    int found = 0;
    while (!found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (eq && (size_t)(eq - line) == strlen(name) && !strncasecmp(line, name, eq - line)) {
            snprintf(value, size, "%s", eq + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

static void narrow(const uint16_t *w, char *out, size_t size)
{
    size_t n = 0;
    for (; w && *w && n + 1 < size; w++)
        out[n++] = *w < 0x100 ? (char)*w : '?';
    out[n] = 0;
}

/* Gives the index-th product (in name order) whose UpgradeCode is the one asked for. */
unsigned MsiEnumRelatedProducts(const char *upgradeCode, unsigned reserved, unsigned index, char *product)
{
    const char *dir = getenv("EVVOTIA_MSI_DIR");
    struct dirent **names;
    char code[64];
    unsigned result = ERROR_NO_MORE_ITEMS;
    int n = dir ? scandir(dir, &names, NULL, alphasort) : -1;
    for (int i = 0; i < n; i++) {
        if (result == ERROR_NO_MORE_ITEMS && names[i]->d_name[0] != '.'
            && property(names[i]->d_name, "UpgradeCode", code, sizeof code)
            && !strcasecmp(code, upgradeCode) && index-- == 0) {
            snprintf(product, 39, "%s", names[i]->d_name);
            result = ERROR_SUCCESS;
        }
        free(names[i]);
    }
    if (n >= 0)
        free(names);
    return result;
}

unsigned MsiGetProductInfo(const uint16_t *product, const uint16_t *name, uint16_t *value, unsigned *size)
{
    char p[64], prop[256], v[4096];
    narrow(product, p, sizeof p);
    narrow(name, prop, sizeof prop);
    if (!property(p, "UpgradeCode", v, sizeof v))
        return ERROR_UNKNOWN_PRODUCT;
    if (!property(p, prop, v, sizeof v))
        return ERROR_UNKNOWN_PROPERTY;
    unsigned len = strlen(v), room = *size;
    *size = len;
    if (len + 1 > room)
        return ERROR_MORE_DATA;
    for (unsigned i = 0; i <= len; i++)
        value[i] = (unsigned char)v[i];
    return ERROR_SUCCESS;
}

unsigned MsiEnumPatchesEx(const uint16_t *product, const uint16_t *userSid, unsigned context, unsigned filter,
                          unsigned index, uint16_t *patchCode, uint16_t *targetProduct, void *targetContext,
                          uint16_t *targetUserSid, unsigned *targetUserSidSize)
{
    return ERROR_NO_MORE_ITEMS;
}

unsigned MsiGetPatchInfoEx(const uint16_t *patch, const uint16_t *product, const uint16_t *userSid,
                           unsigned context, const uint16_t *property, uint16_t *value, unsigned *size)
{
    *size = 0;
    return ERROR_UNKNOWN_PATCH;
}
