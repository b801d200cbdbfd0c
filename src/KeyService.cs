/*
 * Reads a text value from a lock device through SoftKeyPWD. The caller passes "pwd=" followed by a
 * code that is split into the key and seed used by both reads. Every failure returns a
 * ResponseData with success false and a message instead of throwing. The first read gets one byte
 * at offset 0 as the length, and the second reads that many characters from offset 1.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Web;
using System.Runtime.InteropServices;

namespace 软件助手
{
    public class KeyService
    {
        [DllImport("Syn_IDCardRead.dll", EntryPoint = "Syn_GetSAMStatus", CharSet = CharSet.Ansi)]
        public static extern int Syn_GetSAMStatus(int iPortID, int iIfOpen);
        public KeyService()
        { }

        /// <summary>
        /// 读取加密锁信息
        /// </summary>
        /// <param name="strparams">pwd密码</param>
        /// <returns></returns>
        public ResponseData ReadKey(string strparams)
        {
            //返回结果
            ResponseData result = new ResponseData();
            result.success = false;

            try
            {
                // The prefix test ignores case, so "PWD=12345678" is accepted. The rest is trimmed
                // before its length is checked.
                if (strparams == null || strparams.Length < 4 || strparams.Substring(0, 4).ToLower() != "pwd=")
                {
                    result.message = "加密锁读取参数不正确";
                    return result;
                }
                string pwd = strparams.Substring(4).Trim();
                if (string.IsNullOrWhiteSpace(pwd) || pwd.Length < 8)
                {
                    result.message = "加密锁读取密码不符合要求";
                    return result;
                }
                string softkey = "";
                string softseed = "";
                //解析授权码
                if (pwd.Length == 8 || pwd.Length == 16)
                {
                    // With 16 characters, such as "AAAAAAAABBBBBBBB", the key is "AAAAAAAA" and
                    // the seed is "BBBBBBBB". With 8 characters, the key and seed are the same
                    // string.
                    softkey = pwd.Substring(0, 8);
                    softseed = softkey;
                    if (pwd.Length == 16)
                    {
                        softseed = pwd.Substring(8);
                    }
                }
                else
                {
                    try
                    {
                        
                    }
                    catch (Exception err)
                    {

                        result.message = "加密锁读取密钥解密错误";
                        return result;
                    }
                }

                // For any length other than 8 or 16, softkey is still empty here and the method
                // returns.
                if (string.IsNullOrWhiteSpace(softkey))
                {
                    result.message = "未授权读取加密锁";
                    return result;
                }

                SoftKeyPWD softlock = new SoftKeyPWD();
                byte[] Buffer = new byte[1];
                string text = "";
                Int16 offset = 0;
                string pwd2 = "";

                int iret;
                Int16 iLen;

                //提前读出字数
                iret = softlock.YReadEx(Buffer, offset, 1, softkey, softseed, pwd2);
                // One byte caps the stored text length at 255 characters.
                iLen = Buffer[0];
                if (iret != 0)
                {
                    result.message = "读取加密锁信息失败，错误代码：" + iret + ";读取字符串长度错误";
                    return result;
                }

                // The text starts right after the length byte, so the stored layout is one length
                // byte followed by the characters.
                iret = softlock.YReadString(ref text, offset + 1, iLen, softkey, softseed, pwd2);
                if (iret != 0)
                {
                    result.message = "读取加密锁信息失败，错误代码：" + iret + ";读取字符串错误";
                    return result;
                }

                result.success = true;
                result.message = "成功！";
                result.data = text;

                return result;
            }
            catch (Exception err)
            {
                // The full exception text, including the stack trace, goes into the message, and
                // success stays false.
                result.message = "程序错误，请联系技术支持单位：" +  err.ToString();
            }

            return result;
        }
    }
}
