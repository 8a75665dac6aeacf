/*
 * Stand-in for the native HART I/O library winpachart.dll and the HART analog input modules it
 * talks to; neither can be had here. It exports the calls that src/HTIO_SDK.cs declares and serves
 * them from the module file named by WINPACHART_MODULES (else winpachart.txt in the working
 * directory), one module a line: ADDR NAME FIRMWARE MA0 MA1 ... (present input of each channel in mA).
 * Built with: gcc -shared -fPIC -o winpachart.dll.so winpachart.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NOERR 0
#define timeout_er (-1)
#define _CmdError 13
#define LIB_VERSION 100
#define MAX_CH 8
#define MAX_MODULES 64

typedef struct {
    unsigned char preamble, delimeter, addr[5], cmd, data[255];
    unsigned short SdataLen;
} HTSendFrame;

typedef struct {
    unsigned char preamble, delimeter, addr[5], cmd, data[255];
    unsigned short Rdatalen, response_code;
} HTRecvFrame;

typedef struct {
    short addr;
    char name[64], fw[32];
    int nch;
    float ma[MAX_CH];                      /* present inputs, read from the file at each call */
    float zero[MAX_CH], full[MAX_CH];      /* raw inputs taken as 4 mA and 20 mA */
    float hl[2][MAX_CH];                   /* [0] low, [1] high */
    unsigned char wdt_en, wdt_times;
    unsigned short wdt_status;
    double last;
    int has_reply[MAX_CH];
    HTRecvFrame reply[MAX_CH];
} Module;

static Module modules[MAX_MODULES];
static int module_count;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static float value(Module *m, int ch)
{
    return 4 + (m->ma[ch] - m->zero[ch]) * 16 / (m->full[ch] - m->zero[ch]);
}

static unsigned short hex(float v)
{
    float h = (v - 4) / 16 * 65535;
    return h <= 0 ? 0 : h >= 65535 ? 65535 : (unsigned short)(h + 0.5f);
}

/* Finds the module at addr in the module file and brings its state up to this call: the
 * watchdog, then the recorded high and low. NULL when no line has that address. */
static Module *reach(short addr)
{
    const char *path = getenv("WINPACHART_MODULES");
    FILE *f = fopen(path ? path : "winpachart.txt", "r");
    char line[512], name[64], fw[32];
    float ma[MAX_CH];
    int n = 0, found = 0;
    if (!f)
        return NULL;
    while (!found && fgets(line, sizeof line, f)) {
        int a, used;
        char *p = line, *end;
        if (sscanf(line, "%d %63s %31s%n", &a, name, fw, &used) != 3 || a != addr)
            continue;
        for (p += used, n = 0; n < MAX_CH; n++, p = end) {
            ma[n] = strtof(p, &end);
            if (end == p)
                break;
        }
        found = 1;
    }
    fclose(f);
    if (!found)
        return NULL;

    Module *m = NULL;
    for (int i = 0; i < module_count; i++)
        if (modules[i].addr == addr)
            m = &modules[i];
    if (!m) {
        if (module_count == MAX_MODULES)
            return NULL;
        m = &modules[module_count++];
        m->addr = addr;
        for (int c = 0; c < MAX_CH; c++) {
            m->zero[c] = 4;
            m->full[c] = 20;
        }
    }
    strcpy(m->name, name);
    strcpy(m->fw, fw);
    memcpy(m->ma, ma, sizeof ma);
    for (int c = m->nch; c < n; c++) {     /* channels new to this call start their record here */
        m->hl[0][c] = 1e30f;
        m->hl[1][c] = -1e30f;
    }
    m->nch = n;

    double t = now();
    if (m->wdt_en && t - m->last > m->wdt_times / 10.0)
        m->wdt_status = 1;
    m->last = t;
    for (int c = 0; c < n; c++) {
        float v = value(m, c);
        if (v < m->hl[0][c])
            m->hl[0][c] = v;
        if (v > m->hl[1][c])
            m->hl[1][c] = v;
    }
    return m;
}

/* Reach the module (and check the channel); end the call with the error when that fails. */
#define REACH(m, addr) \
    Module *m = reach(addr); \
    if (!m) return timeout_er
#define REACH_CH(m, addr, ch) \
    REACH(m, addr); \
    if ((ch) >= m->nch) return _CmdError

int hart_GetLibVer(void)
{
    return LIB_VERSION;
}

int hart_GetModuleName(void *port, short iAddr, char *InBuf, short iCheckSum, unsigned short wTimeout)
{
    REACH(m, iAddr);
    strcpy(InBuf, m->name);
    return NOERR;
}

int hart_GetFwVersion(void *port, short iAddr, char *InBuf, short iCheckSum, unsigned short wTimeout)
{
    REACH(m, iAddr);
    strcpy(InBuf, m->fw);
    return NOERR;
}

int hart_ReadChfVal(void *port, short iAddr, unsigned char ch, float *fVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    fVal[0] = value(m, ch);
    return NOERR;
}

int hart_ReadChhVal(void *port, short iAddr, unsigned char ch, unsigned short *hVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    hVal[0] = hex(value(m, ch));
    return NOERR;
}

int hart_ReadAllfVal(void *port, short iAddr, float *fVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, 0);
    for (int c = 0; c < m->nch; c++)
        fVal[c] = value(m, c);
    return NOERR;
}

int hart_ReadAllhVal(void *port, short iAddr, unsigned short *hVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, 0);
    for (int c = 0; c < m->nch; c++)
        hVal[c] = hex(value(m, c));
    return NOERR;
}

int hart_ReadChHLfVal(void *port, short iAddr, unsigned char HLState, unsigned char ch, float *fVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    fVal[0] = m->hl[HLState != 0][ch];
    return NOERR;
}

int hart_ReadChHLhVal(void *port, short iAddr, unsigned char HLState, unsigned char ch, unsigned short *hVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    hVal[0] = hex(m->hl[HLState != 0][ch]);
    return NOERR;
}

int hart_ReadAllChHLfVal(void *port, short iAddr, unsigned char HLState, float *fVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, 0);
    for (int c = 0; c < m->nch; c++)
        fVal[c] = m->hl[HLState != 0][c];
    return NOERR;
}

int hart_ReadAllChHLhVal(void *port, short iAddr, unsigned char HLState, unsigned short *hVal, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, 0);
    for (int c = 0; c < m->nch; c++)
        hVal[c] = hex(m->hl[HLState != 0][c]);
    return NOERR;
}

int hart_ClrChHLVal(void *port, short iAddr, unsigned char HLState, unsigned char ch, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    m->hl[HLState != 0][ch] = value(m, ch);
    return NOERR;
}

int hart_ClrAllChHLVal(void *port, short iAddr, unsigned char HLState, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, 0);
    for (int c = 0; c < m->nch; c++)
        m->hl[HLState != 0][c] = value(m, c);
    return NOERR;
}

int hart_SetZeroCal(void *port, short iAddr, unsigned char ch, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    m->zero[ch] = m->ma[ch];
    return NOERR;
}

int hart_SetFullCal(void *port, short iAddr, unsigned char ch, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    m->full[ch] = m->ma[ch];
    return NOERR;
}

int hart_SetWDTConfig(void *port, short iAddr, unsigned char Enwdt, unsigned char times, short iCheckSum, unsigned short wTimeout)
{
    REACH(m, iAddr);
    m->wdt_en = Enwdt;
    m->wdt_times = times;
    return NOERR;
}

int hart_GetWDTConfig(void *port, short iAddr, unsigned char *Enwdt, unsigned char *times, short iCheckSum, unsigned short wTimeout)
{
    REACH(m, iAddr);
    Enwdt[0] = m->wdt_en;
    times[0] = m->wdt_times;
    return NOERR;
}

int hart_GetWDTStatus(void *port, short iAddr, unsigned short *status, short iCheckSum, unsigned short wTimeout)
{
    REACH(m, iAddr);
    status[0] = m->wdt_status;
    return NOERR;
}

int hart_RstWDTStatus(void *port, short iAddr, short iCheckSum, unsigned short wTimeout)
{
    REACH(m, iAddr);
    m->wdt_status = 0;
    return NOERR;
}

/* The field device on the channel answers at once: its reply waits for the next hart_Recv. */
int hart_Send(void *port, short iAddr, HTSendFrame *HTFrame, unsigned char ch, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    HTRecvFrame *r = &m->reply[ch];
    memset(r, 0, sizeof *r);
    r->preamble = HTFrame->preamble;
    r->delimeter = HTFrame->delimeter | 0x04;
    memcpy(r->addr, HTFrame->addr, sizeof r->addr);
    r->cmd = HTFrame->cmd;
    r->Rdatalen = HTFrame->SdataLen;
    memcpy(r->data, HTFrame->data, sizeof r->data);
    m->has_reply[ch] = 1;
    return NOERR;
}

int hart_Recv(void *port, short iAddr, HTRecvFrame *HTFrame, unsigned char ch, short iCheckSum, unsigned short wTimeout)
{
    REACH_CH(m, iAddr, ch);
    if (!m->has_reply[ch])
        return timeout_er;
    *HTFrame = m->reply[ch];
    m->has_reply[ch] = 0;
    return NOERR;
}
