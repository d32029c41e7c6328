/*
 * Stand-in for the PCAN driver CANAPI2.DLL (outside code that cannot be had here), built as
 * libCANAPI2.so; Mono finds it through <dllmap dll="CANAPI2.DLL" target="libCANAPI2.so"/> in the
 * exe's .config. It holds only the eight functions 030 PeakAdapter/PCAN.cs calls, with the
 * signatures of CanAPI_Functions.cs (default calling convention, ANSI strings, handles as bytes,
 * the 14-byte packed TCANMsg). There is no bus and no device: it answers nothing by itself.
 *
 * Registering a client, connecting to any named net and registering a message range succeed.
 * Files live in the folder named by the environment variable CANAPI2_DIR:
 *   sent.txt  each frame given to CAN_Write is appended as one line;
 *   feed.txt  CAN_Read answers its lines in order, one frame per call, and remembers where it
 *             stopped, so a line appended later is read later; with no unread line it returns
 *             CAN_ERR_QRCVEMPTY (0x20), the code that ends PCAN.cs's read loop.
 * A line is: ID, message type, length, then the eight data bytes (data[0] first), all hex,
 * separated by spaces, e.g. "00000123 02 08 01 02 03 04 05 06 07 08". sent.txt is written as
 * %08X and %02X; feed.txt takes any hex width or case and skips lines it cannot read.
 * Without CANAPI2_DIR frames written are dropped and nothing is read.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define CAN_ERR_OK 0u
#define CAN_ERR_QRCVEMPTY 0x20u
#define HCLIENT 1
#define HNET 1
#define HHW 1
#define CAN_PARAM_NETHW 19

#pragma pack(push, 1)
typedef struct { uint32_t id; uint8_t msgtype; uint8_t len; uint8_t data[8]; } TCANMsg;
#pragma pack(pop)
typedef struct { uint32_t millis; uint16_t millis_overflow; uint16_t micros; } TCANTimestamp;

static char feed_path[4096];
static long feed_pos;

static int path_of(char *buf, size_t size, const char *name)
{
    const char *dir = getenv("CANAPI2_DIR");
    if (dir == NULL || *dir == '\0')
        return 0;
    snprintf(buf, size, "%s/%s", dir, name);
    return 1;
}

uint32_t CAN_RegisterClient(const char *lpszName, uint32_t hwnd, uint8_t *hClient)
{
    *hClient = HCLIENT;
    return CAN_ERR_OK;
}

uint8_t CAN_ConnectToNet(uint8_t hClient, const char *lpszNetName, uint8_t *hNet)
{
    *hNet = HNET;
    return CAN_ERR_OK;
}

uint32_t CAN_RegisterMsg(uint8_t hClient, uint8_t hNet, TCANMsg *pMsg1, TCANMsg *pMsg2)
{
    return CAN_ERR_OK;
}

uint32_t CAN_GetNetParam(uint8_t hNet, int32_t wParam, uint32_t *pBuff, uint32_t wBuffLen)
{
    if (wParam == CAN_PARAM_NETHW)
        *pBuff = HHW;
    return CAN_ERR_OK;
}

uint32_t CAN_Write(uint8_t hClient, uint8_t hNet, TCANMsg *msg, TCANTimestamp *sendTime)
{
    char path[4096];
    FILE *f;
    if (!path_of(path, sizeof path, "sent.txt") || (f = fopen(path, "a")) == NULL)
        return CAN_ERR_OK;
    fprintf(f, "%08X %02X %02X", msg->id, msg->msgtype, msg->len);
    for (int i = 0; i < 8; i++)
        fprintf(f, " %02X", msg->data[i]);
    fputc('\n', f);
    fclose(f);
    return CAN_ERR_OK;
}

uint32_t CAN_Read(uint8_t hClient, TCANMsg *msg, uint8_t *hNet, TCANTimestamp *rcvTime)
{
    char path[4096], line[512];
    unsigned v[11];
    FILE *f;
    if (!path_of(path, sizeof path, "feed.txt"))
        return CAN_ERR_QRCVEMPTY;
    /* Another folder, or a feed cut shorter than what was read, starts over at its top. */
    if (strcmp(path, feed_path) != 0)
    {
        strcpy(feed_path, path);
        feed_pos = 0;
    }
    if ((f = fopen(path, "r")) == NULL)
        return CAN_ERR_QRCVEMPTY;
    fseek(f, 0, SEEK_END);
    if (ftell(f) < feed_pos)
        feed_pos = 0;
    fseek(f, feed_pos, SEEK_SET);
    while (fgets(line, sizeof line, f) != NULL)
    {
        int ok = sscanf(line, "%x %x %x %x %x %x %x %x %x %x %x", &v[0], &v[1], &v[2], &v[3],
                        &v[4], &v[5], &v[6], &v[7], &v[8], &v[9], &v[10]) == 11;
        /* A last line still being written (no newline, not whole) waits for the next call. */
        if (!ok && strchr(line, '\n') == NULL)
            break;
        feed_pos = ftell(f);
        if (!ok)
            continue;
        fclose(f);
        msg->id = v[0];
        msg->msgtype = (uint8_t)v[1];
        msg->len = (uint8_t)v[2];
        for (int i = 0; i < 8; i++)
            msg->data[i] = (uint8_t)v[3 + i];
        *hNet = HNET;
        memset(rcvTime, 0, sizeof *rcvTime);
        return CAN_ERR_OK;
    }
    fclose(f);
    return CAN_ERR_QRCVEMPTY;
}

uint32_t CAN_DisconnectFromNet(uint8_t hClient, uint8_t hNet)
{
    return CAN_ERR_OK;
}

uint32_t CAN_RemoveClient(uint8_t hClient)
{
    return CAN_ERR_OK;
}
