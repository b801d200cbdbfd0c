/* 替身：Windows 的 user32，只有 PulicFromFunction 调用的 FindWindow 和 SetParent。
   桌面窗口类 Progman 答一个非零句柄，别的类答零；SetParent 不做事，答零。 */
#include <stdint.h>
#include <string.h>

intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return lpClassName != NULL && strcmp(lpClassName, "Progman") == 0 ? 0x10010 : 0;
}

intptr_t SetParent(intptr_t hWndChild, intptr_t hWndNewParent)
{
    return 0;
}
