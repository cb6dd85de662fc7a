/* Stand-in for MSVCR90.dll's operator new (??2@YAPAXI@Z), the Visual C++ 2008
   runtime that Linux lacks: pieces of one anonymous mmap at a low address, so
   that addresses fit the int fields of the 32-bit program. */
#include <stddef.h>
#include <sys/mman.h>

#define ARENA_SIZE (256u << 20)

static char *next, *end;

void *operator_new(unsigned size)
{
    void *piece;
    if (next == NULL) {
        next = mmap((void *)0x10000000, ARENA_SIZE, PROT_READ | PROT_WRITE,
                    MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
        if (next == MAP_FAILED)
            return next = NULL;
        end = next + ARENA_SIZE;
    }
    size = (size + 15) & ~15u;
    if (size > (size_t)(end - next))
        return NULL;
    piece = next;
    next += size;
    return piece;
}
