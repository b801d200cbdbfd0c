/*
 * Result sent back: a success flag, a message and an optional payload.
 */
namespace 软件助手
{
    /// <summary>
    /// 返回给网页的结果
    /// </summary>
    public class ResponseData
    {
        public bool success;

        public string message;

        public object data;
    }
}
