/*
 * Stand-in for the patrol reader and its driver commapi.dll: the calls the program makes, playing
 * one reader described by the text file that the environment variable PATROL_READER names.
 * First line: "USB <numeric id>" or "OLED <8 hex digits of the 4-byte id>". Each further line is
 * one stored record in hex (11 bytes for USB, 15 for OLED, zeros after what is given; the first
 * 5 bytes are the tag number). Clearing the reader leaves only the first line.
 * Without the file no reader is attached, and the calls fail.
 * Built to libcommapi.so, which Mono loads for DllImport("commapi.dll").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_RECORDS 65000

static char kind[8];
static char id[32];
static unsigned char records[MAX_RECORDS][15];
static int count;

/* Reads the reader file; 0 when there is none. */
static int load(void)
{
    const char *path = getenv("PATROL_READER");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[256];
    count = 0;
    if (!f)
        return 0;
    if (fscanf(f, "%7s %31s", kind, id) != 2) {
        fclose(f);
        return 0;
    }
    while (fgets(line, sizeof line, f) && count < MAX_RECORDS) {
        unsigned int byte;
        int n = 0, used;
        char *p = line;
        if (strspn(line, " \t\r\n") == strlen(line))
            continue;
        memset(records[count], 0, 15);
        while (n < 15 && sscanf(p, "%2x%n", &byte, &used) == 1) {
            records[count][n++] = (unsigned char)byte;
            p += used;
        }
        count++;
    }
    fclose(f);
    return 1;
}

static int is(const char *k)
{
    return load() && strcmp(kind, k) == 0;
}

/* Empties the records, keeping the reader's line. */
static int clear(void)
{
    FILE *f = fopen(getenv("PATROL_READER"), "w");
    if (!f)
        return 0;
    fprintf(f, "%s %s\n", kind, id);
    fclose(f);
    return 1;
}

/* 1 when a USB reader is attached. */
int findA(void)
{
    return is("USB") ? 1 : 0;
}

int Usb_Hua_GetID(int *patrolnum)
{
    if (!is("USB"))
        return -1;
    *patrolnum = atoi(id);
    return 1;
}

int Usb_Hua_GetCount(int *ncount)
{
    if (!is("USB"))
        return -1;
    *ncount = count;
    return 1;
}

/* nsetp records of 11 bytes from record nstart; past the last record the memory reads blank. */
int USB_ReadDataEx2(int nstart, int nsetp, unsigned char *strTime)
{
    int i;
    if (!is("USB"))
        return -1;
    for (i = 0; i < nsetp; i++) {
        if (nstart + i < count)
            memcpy(strTime + i * 11, records[nstart + i], 11);
        else
            memset(strTime + i * 11, 0, 11);
    }
    return 1;
}

int Usb_Hua_DelData(void)
{
    return is("USB") ? clear() : -1;
}

/* Shows a message on the reader's screen. */
int OLED_USB_SHOW(unsigned char *data)
{
    return is("OLED") ? 1 : 0;
}

int OLED_KoGetData(unsigned char *realid, int *ncount, unsigned char *buttons)
{
    int i;
    unsigned int b[4];
    if (!is("OLED") || sscanf(id, "%2x%2x%2x%2x", &b[0], &b[1], &b[2], &b[3]) != 4)
        return 0;
    for (i = 0; i < 4; i++)
        realid[i] = (unsigned char)b[i];
    memcpy(buttons, records, (size_t)count * 15);
    *ncount = count;
    return 1;
}

int OLED_KoDeleteData(void)
{
    return is("OLED") ? clear() : 0;
}
