// 替身：USB 加密锁和它的 SDK 类，只有 KeyService.ReadKey 调用的两个方法。
// 加密锁是环境变量 SOFTKEY_FILE 指向的文本文件：第一行是两个 8 位读密码（先 key 后 seed），
// 第二行是锁里存的文字。锁的存储区：一个字节的文字字节数，接着是文字的 UTF-8 字节。
using System;
using System.IO;
using System.Text;

namespace 软件助手
{
    public class SoftKeyPWD
    {
        public int YReadEx(byte[] buffer, short address, short len, string key, string seed, string path)
        {
            byte[] memory;
            int iret = Open(address, len, key, seed, out memory);
            if (iret == 0)
            {
                Array.Copy(memory, address, buffer, 0, len);
            }
            return iret;
        }

        public int YReadString(ref string text, int address, short len, string key, string seed, string path)
        {
            byte[] memory;
            int iret = Open(address, len, key, seed, out memory);
            if (iret == 0)
            {
                text = Encoding.UTF8.GetString(memory, address, len);
            }
            return iret;
        }

        // 0：可读；1：没有加密锁；2：密码不对；3：超出存储区
        private static int Open(int address, int len, string key, string seed, out byte[] memory)
        {
            memory = null;
            string file = Environment.GetEnvironmentVariable("SOFTKEY_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return 1;
            }
            string[] lines = File.ReadAllLines(file, Encoding.UTF8);
            if (lines[0] != key + seed)
            {
                return 2;
            }
            byte[] text = Encoding.UTF8.GetBytes(lines.Length > 1 ? lines[1] : "");
            memory = new byte[text.Length + 1];
            memory[0] = (byte)text.Length;
            text.CopyTo(memory, 1);
            if (address + len > memory.Length)
            {
                memory = null;
                return 3;
            }
            return 0;
        }
    }
}
