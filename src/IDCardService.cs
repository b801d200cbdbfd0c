/*
 * Reads the text fields of an ID card from a native reader library and returns them in a
 * ResponseData. ReadIDCard opens the port in PortID, checks the SAM status through KeyService,
 * fills an IDCardData with Syn_ReadMsg, then closes the port. The first nonzero return code ends
 * the read and is put into the message.
 */
using System.Runtime.InteropServices;

namespace 软件助手
{
    /// <summary>
    /// 身份证上的文字信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct IDCardData
    {
        /// <summary>
        /// Each ByValTStr field is an inline ANSI buffer of SizeConst bytes, so field order and
        /// sizes fix the native layout: 32+8+32+18+128+38+64+18+18 = 356 bytes, each read back up
        /// to its first null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Sex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Nation;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string Born;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 38)]
        public string IDCardNo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string GrantDept;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string UserLifeBegin;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string UserLifeEnd;
    }

    public class IDCardService
    {
        /// <summary>
        /// ReadIDCard treats 0 from these imports as success and any other value as an error code.
        /// </summary>
        [DllImport("Syn_IDCardRead.dll", EntryPoint = "Syn_OpenPort", CharSet = CharSet.Ansi)]
        public static extern int Syn_OpenPort(int iPortID);
        [DllImport("Syn_IDCardRead.dll", EntryPoint = "Syn_ClosePort", CharSet = CharSet.Ansi)]
        public static extern int Syn_ClosePort(int iPortID);
        [DllImport("Syn_IDCardRead.dll", EntryPoint = "Syn_ReadMsg", CharSet = CharSet.Ansi)]
        public static extern int Syn_ReadMsg(int iPortID, int iIfOpen, ref IDCardData pIDCardData);

        // 读卡器所在的 USB 端口
        public int PortID = 1001;

        /// <summary>
        /// 读取身份证信息
        /// </summary>
        /// <returns></returns>
        public ResponseData ReadIDCard()
        {
            //返回结果
            ResponseData result = new ResponseData();
            // Starts as a failure so each early return only needs a message; data stays null then.
            result.success = false;

            // Opened before the try, so a failed open returns without calling Syn_ClosePort.
            int iret = Syn_OpenPort(PortID);
            if (iret != 0)
            {
                result.message = "打开身份证读卡器端口失败，错误代码：" + iret;
                return result;
            }
            try
            {
                iret = KeyService.Syn_GetSAMStatus(PortID, 0);
                if (iret != 0)
                {
                    result.message = "身份证读卡器SAM状态错误，错误代码：" + iret;
                    return result;
                }

                IDCardData card = new IDCardData();
                // The native side writes into card through the ref; on a nonzero code the struct
                // is dropped.
                iret = Syn_ReadMsg(PortID, 0, ref card);
                if (iret != 0)
                {
                    result.message = "读取身份证信息失败，错误代码：" + iret;
                    return result;
                }

                result.success = true;
                result.message = "成功！";
                result.data = card;
                return result;
            }
            finally
            {
                // Runs on each return inside the try and on an exception, so an opened port is
                // closed again.
                Syn_ClosePort(PortID);
            }
        }
    }
}
