/*
 * Stand-in for the kernel32.dll functions that the project calls by [DllImport("kernel32.dll")]
 * (Windows' own library), built into bin/ as libkernel32.so and mapped by <dllmap> in the calling
 * assemblies' .dll.config files:
 *   VirtualAlloc, VirtualFree          RenreVia.Base Memory/VirtualAllocAllocator
 *   RtlMoveMemory, RtlZeroMemory, RtlFillMemory, CopyMemory, MoveMemory, ZeroMemory, FillMemory
 *                                      RenreVia.Base RawFrame, RenreVia.ImageProcessing LineDetector
 *   CreateActCtxW, ActivateActCtx, DeactivateActCtx, ReleaseActCtx
 *                                      RenreVia.Base ActivationContext (side-by-side manifests)
 *   SetSystemTime                      RenreVia.Cameras.QHY GPSInfoForm
 * Plain behaviour on Linux: memory comes from mmap (zeroed, as VirtualAlloc's committed pages are);
 * there are no activation contexts; the system clock is never changed.
 */
#include <stdint.h>
#include <string.h>
#include <errno.h>
#include <sys/mman.h>

#define EXPORT __attribute__((visibility("default")))
#define MEM_COMMIT 0x1000
#define MEM_RESERVE 0x2000
#define MEM_DECOMMIT 0x4000
#define MEM_RELEASE 0x8000
#define PAGE_NOACCESS 0x01
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED 50
#define ERROR_PRIVILEGE_NOT_HELD 1314

/* Mono reads the "last error" of SetLastError=true imports from errno on Linux. */
static void SetLastErrorCode(int code) { errno = code; }

/* Reserved and committed pages are both mapped read/write and zeroed. A region's size is kept in
   a header page just before it, so that VirtualFree(MEM_RELEASE) with size 0 can unmap it all. */
#define HEADER 4096

EXPORT void* VirtualAlloc(void* address, size_t size, uint32_t allocationType, uint32_t protect)
{
    (void)protect;
    if (size == 0) { SetLastErrorCode(ERROR_INVALID_PARAMETER); return NULL; }
    if (address != NULL && !(allocationType & MEM_RESERVE)) {
        /* Committing pages inside a region this stand-in has already mapped: they are usable. */
        return address;
    }
    uint8_t* p = (uint8_t*)mmap(NULL, size + HEADER, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    if (p == MAP_FAILED) { SetLastErrorCode(ERROR_NOT_ENOUGH_MEMORY); return NULL; }
    *(size_t*)p = size + HEADER;
    return p + HEADER;
}

EXPORT int VirtualFree(void* address, size_t size, uint32_t freeType)
{
    if (address == NULL) { SetLastErrorCode(ERROR_INVALID_PARAMETER); return 0; }
    if (freeType & MEM_RELEASE) {
        if (size != 0) { SetLastErrorCode(ERROR_INVALID_PARAMETER); return 0; }
        uint8_t* base = (uint8_t*)address - HEADER;
        return munmap(base, *(size_t*)base) == 0;
    }
    if (freeType & MEM_DECOMMIT) {
        /* Decommitted pages read as zero when committed again. */
        memset(address, 0, size);
        return 1;
    }
    SetLastErrorCode(ERROR_INVALID_PARAMETER);
    return 0;
}

EXPORT void RtlMoveMemory(void* dest, const void* src, size_t length) { memmove(dest, src, length); }
EXPORT void MoveMemory(void* dest, const void* src, size_t length) { memmove(dest, src, length); }
EXPORT void CopyMemory(void* dest, const void* src, size_t length) { memmove(dest, src, length); }
EXPORT void RtlZeroMemory(void* dest, size_t length) { memset(dest, 0, length); }
EXPORT void ZeroMemory(void* dest, size_t length) { memset(dest, 0, length); }
EXPORT void RtlFillMemory(void* dest, size_t length, uint8_t fill) { memset(dest, fill, length); }
EXPORT void FillMemory(void* dest, size_t length, uint8_t fill) { memset(dest, fill, length); }

/* Activation contexts (side-by-side COM manifests) have no meaning here: a context is a plain
   token, and activating it changes nothing, so code that wraps its COM calls in one runs on. */
static int g_actCtxToken;
EXPORT void* CreateActCtxW(void* actctx) { (void)actctx; return &g_actCtxToken; }
EXPORT int ActivateActCtx(void* context, void** cookie) { (void)context; if (cookie) *cookie = &g_actCtxToken; return 1; }
EXPORT int DeactivateActCtx(int flags, void* cookie) { (void)flags; (void)cookie; return 1; }
EXPORT void ReleaseActCtx(void* context) { (void)context; }

/* The program may not set the computer's clock here. */
EXPORT int SetSystemTime(const void* systemTime) { (void)systemTime; SetLastErrorCode(ERROR_PRIVILEGE_NOT_HELD); return 0; }
