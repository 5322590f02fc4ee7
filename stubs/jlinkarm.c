/*
 * Stand-in for JLinkARM.dll: a J-Link probe with its target chip, for running UART_Control
 * without the hardware. It is not the probe's software.
 * Target RAM is the file named by JLINK_RAM, read and written in place, so another program (or dd)
 * can play the chip's firmware while UART_Control runs. File offset = address & 0x00FFFFFF;
 * reads past the end of the file give zeros. JLINK_DownloadFile writes into <JLINK_RAM>.flash.
 */
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static int ram = -1;
static char device[128];
static int connected;
static int halted;

void JLINKARM_Open(void)
{
    const char *path = getenv("JLINK_RAM");
    if (ram >= 0)
        close(ram);
    ram = path ? open(path, O_RDWR) : -1;
    connected = 0;
    halted = 0;
}

int JLINKARM_IsOpen(void) { return ram >= 0; }
unsigned JLINKARM_GetDLLVersion(void) { return 10000; }
unsigned JLINKARM_GetHardwareVersion(void) { return 10000; }
unsigned JLINKARM_GetSN(void) { return 12345678; }
int JLINKARM_GetId(void) { return 0x12345678; }
unsigned JLINKARM_TIF_Select(int type) { (void)type; return 0; }
void JLINKARM_SetSpeed(int speed) { (void)speed; }

/* "device = NAME": records NAME; non-zero for an empty NAME or another command. */
int JLINKARM_ExecCommand(const char *cmd, int a, int b)
{
    const char *name;
    size_t n;
    (void)a; (void)b;
    if (strncmp(cmd, "device", 6) != 0 || !(name = strchr(cmd, '=')))
        return 1;
    for (name++; *name == ' '; name++)
        ;
    for (n = strlen(name); n > 0 && name[n - 1] == ' '; n--)
        ;
    if (n >= sizeof device)
        n = sizeof device - 1;
    memcpy(device, name, n);
    device[n] = 0;
    return n == 0;
}

int JLINKARM_Connect(void)
{
    connected = ram >= 0 && device[0];
    return connected ? 0 : -1;
}

int JLINKARM_IsConnected(void) { return connected; }

int JLINKARM_ReadMem(unsigned addr, unsigned count, unsigned char *p)
{
    ssize_t got;
    if (!connected)
        return -1;
    got = pread(ram, p, count, addr & 0x00FFFFFF);
    if (got < 0)
        got = 0;
    memset(p + got, 0, count - got);
    return 0;
}

int JLINKARM_WriteMem(unsigned addr, unsigned count, const unsigned char *p)
{
    if (!connected || pwrite(ram, p, count, addr & 0x00FFFFFF) != (ssize_t)count)
        return -1;
    return 0;
}

void JLINKARM_Reset(void) { halted = 0; }
void JLINKARM_Go(void) { halted = 0; }
int JLINKARM_IsHalted(void) { return halted; }

int JLINKARM_Halt(void)
{
    if (!connected)
        return -1;
    halted = 1;
    return 0;
}

int JLINK_DownloadFile(const char *file, unsigned addr)
{
    char path[4096], buf[4096];
    FILE *in, *out;
    size_t n;
    if (!connected || !halted || !(in = fopen(file, "rb")))
        return -1;
    snprintf(path, sizeof path, "%s.flash", getenv("JLINK_RAM"));
    if (!(out = fopen(path, "r+b")) && !(out = fopen(path, "w+b"))) {
        fclose(in);
        return -1;
    }
    fseek(out, addr, SEEK_SET);
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) == 0 ? 0 : -1;
}
