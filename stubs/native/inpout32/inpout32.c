/* Stand-in for inpout32.dll (the InpOut32 port I/O driver that RenreVia.LXControl.Parallel calls to
 * drive the parallel port's data lines). No hardware is touched: each port address has a latch byte
 * that Out32 sets and Inp32 reads back, the "driver" always reports open, and every write is
 * recorded (port, value, time) so a test can read back the bit sequence through InpOutStubWriteCount and
 * InpOutStubWrite. Built into bin/ as libinpout32.so; RenreVia.LXControl.Parallel.dll.config maps
 * inpout32.dll to it for Mono. */

#include <stdint.h>
#include <time.h>

#define PORTS 65536
#define MAX_WRITES 4096

static uint16_t latch[PORTS];
static int32_t written_port[MAX_WRITES];
static uint32_t written_value[MAX_WRITES];
static double written_seconds[MAX_WRITES];
static int write_count;

static void record(int32_t port, uint32_t value)
{
    if (write_count < MAX_WRITES)
    {
        written_port[write_count] = port;
        written_value[write_count] = value;
        struct timespec now;
        clock_gettime(CLOCK_MONOTONIC, &now);
        written_seconds[write_count] = now.tv_sec + now.tv_nsec / 1e9;
    }
    write_count++;
}

unsigned int IsInpOutDriverOpen(void) { return 1; }

void Out32(short port, short data)
{
    latch[(uint16_t)port] = (uint16_t)(data & 0xff);
    record((uint16_t)port, (uint16_t)(data & 0xff));
}

short Inp32(short port) { return (short)latch[(uint16_t)port]; }

void DlPortWritePortUshort(short port, unsigned short data)
{
    latch[(uint16_t)port] = data;
    record((uint16_t)port, data);
}

unsigned short DlPortReadPortUshort(short port) { return latch[(uint16_t)port]; }

void DlPortWritePortUlong(int port, unsigned int data)
{
    latch[(uint16_t)port] = (uint16_t)data;
    record((uint16_t)port, data);
}

unsigned int DlPortReadPortUlong(int port) { return latch[(uint16_t)port]; }

/* Test seam: the number of writes so far, and the value, port and time (monotonic seconds) of
 * write i (-1 when out of range). */
int InpOutStubWriteCount(void) { return write_count; }

int InpOutStubWrite(int i)
{
    return i >= 0 && i < write_count && i < MAX_WRITES ? (int)written_value[i] : -1;
}

int InpOutStubWritePort(int i)
{
    return i >= 0 && i < write_count && i < MAX_WRITES ? written_port[i] : -1;
}

double InpOutStubWriteSeconds(int i)
{
    return i >= 0 && i < write_count && i < MAX_WRITES ? written_seconds[i] : -1;
}
