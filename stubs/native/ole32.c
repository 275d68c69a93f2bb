/*
 * Stand-in for the device's imaging COM server (the Imaging Factory that DaldaLix.Imaging
 * creates from its CLSID). Under Mono, Activator.CreateInstance on a COM type calls
 * CoCreateInstance in ole32, so this library exports that one function. It hands out a single
 * static COM object for IImagingFactory: IUnknown first, then the factory's slots in the order
 * Imaging.cs declares them. Decoding images is device drawing and is not rebuilt:
 * CreateImageFromBuffer succeeds with no image, which DaldaLix's DrawIImage skips.
 */
#include <stdint.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

#define S_OK ((HRESULT)0)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_POINTER ((HRESULT)0x80004003)

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IImagingFactory = { 0x327ABDA7, 0x072B, 0x11D3, { 0x9D, 0x7B, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E } };

typedef struct Factory { const void **vtable; } Factory;

static HRESULT QueryInterface(Factory *self, const GUID *iid, void **object)
{
    if (!object)
        return E_POINTER;
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IImagingFactory, sizeof(GUID))) {
        *object = 0;
        return E_NOINTERFACE;
    }
    *object = self;
    return S_OK;
}

/* The one object lives as long as the process, so counting references has nothing to free. */
static uint32_t AddRef(Factory *self) { return 1; }
static uint32_t Release(Factory *self) { return 1; }

static HRESULT NotImplemented(Factory *self) { return E_NOTIMPL; }

static HRESULT CreateImageFromFile(Factory *self, const void *fileName, void **image)
{
    if (image)
        *image = 0;
    return E_NOTIMPL;
}

static HRESULT CreateImageFromBuffer(Factory *self, const void *buffer, uint32_t size, int32_t disposalFlag, void **image)
{
    if (!image)
        return E_POINTER;
    *image = 0;
    return S_OK;
}

static const void *factoryVtable[] = {
    (const void *)QueryInterface, (const void *)AddRef, (const void *)Release,
    (const void *)NotImplemented,        /* CreateImageFromStream */
    (const void *)CreateImageFromFile,
    (const void *)CreateImageFromBuffer,
    (const void *)NotImplemented,        /* CreateNewBitmap */
    (const void *)NotImplemented,        /* CreateBitmapFromImage */
    (const void *)NotImplemented,        /* CreateBitmapFromBuffer */
    (const void *)NotImplemented,        /* CreateImageDecoder */
    (const void *)NotImplemented,        /* CreateImageEncoderToStream */
    (const void *)NotImplemented,        /* CreateImageEncoderToFile */
    (const void *)NotImplemented,        /* GetInstalledDecoders */
    (const void *)NotImplemented,        /* GetInstalledEncoders */
    (const void *)NotImplemented,        /* InstallImageCodec */
    (const void *)NotImplemented,        /* UninstallImageCodec */
};

static Factory factory = { factoryVtable };

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **object)
{
    return QueryInterface(&factory, iid, object);
}
