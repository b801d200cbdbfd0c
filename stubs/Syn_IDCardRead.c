/* 替身：身份证读卡器的 Syn_IDCardRead.dll，只有 IDCardService 和 KeyService 声明的入口。
   读卡器接在端口 1001 上。卡是环境变量 IDCARD_FILE 指向的 UTF-8 文本文件，
   一行一项，按 IDCardData 的顺序；没有这个文件就是读卡器上没有卡。 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define READER_PORT 1001

typedef struct {
    char Name[32];
    char Sex[8];
    char Nation[32];
    char Born[18];
    char Address[128];
    char IDCardNo[38];
    char GrantDept[64];
    char UserLifeBegin[18];
    char UserLifeEnd[18];
} IDCardData;

static int opened;

static int ready(int iPortID, int iIfOpen)
{
    if (iPortID != READER_PORT)
        return -1;
    return opened || iIfOpen ? 0 : -2;
}

int Syn_OpenPort(int iPortID)
{
    if (iPortID != READER_PORT)
        return -1;
    opened = 1;
    return 0;
}

int Syn_ClosePort(int iPortID)
{
    if (iPortID != READER_PORT)
        return -1;
    opened = 0;
    return 0;
}

int Syn_GetSAMStatus(int iPortID, int iIfOpen)
{
    return ready(iPortID, iIfOpen);
}

int Syn_ReadMsg(int iPortID, int iIfOpen, IDCardData *pIDCardData)
{
#define FIELD(name) { pIDCardData->name, sizeof(pIDCardData->name) }
    struct { char *text; size_t size; } fields[] = {
        FIELD(Name), FIELD(Sex), FIELD(Nation), FIELD(Born), FIELD(Address),
        FIELD(IDCardNo), FIELD(GrantDept), FIELD(UserLifeBegin), FIELD(UserLifeEnd) };
    char line[256];
    const char *path = getenv("IDCARD_FILE");
    FILE *card;
    int i, iret = ready(iPortID, iIfOpen);

    if (iret != 0)
        return iret;
    card = path != NULL ? fopen(path, "r") : NULL;
    if (card == NULL)
        return -3;
    memset(pIDCardData, 0, sizeof(IDCardData));
    for (i = 0; i < 9 && fgets(line, sizeof(line), card) != NULL; i++) {
        line[strcspn(line, "\r\n")] = '\0';
        strncpy(fields[i].text, line, fields[i].size - 1);
    }
    fclose(card);
    return 0;
}
