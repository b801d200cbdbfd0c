/*
 * Runs a small HTTP endpoint on localhost that callers drive with a "command" query parameter to
 * read an ID card, read a key or capture a camera image, and answers with JSON or JSONP.
 * InitLocalServer creates and starts the shared _listener once. StartHandleRequest then queues one
 * thread-pool loop that blocks for each request, dispatches on the command and closes the
 * response. The handlers pass their results through ReturnMessage or SendBackMsg, which picks the
 * content type and wraps the body in a callback when one is given. The loop keeps running while
 * _listener is non-null and ends when GetContext throws.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using CameraControlTool;

namespace 软件助手
{
    public class WatchTask
    {
        /// <summary>
        /// Read only when the listener is built, so changing it after InitLocalServer has run has
        /// no effect.
        /// </summary>
        public int ListenerPort = 60089;

        /// <summary>
        /// Null until InitLocalServer assigns it; the request loop checks this field.
        /// </summary>
        public HttpListener _listener;

        public void InitLocalServer()
        {
            try
            {
                // The null check keeps repeated calls from adding the prefix again or restarting
                // the listener.
                if (_listener == null)
                {
                    _listener = new HttpListener();
                    string listenerString = "http://localhost:" +
                                            ListenerPort.ToString() + "/eic/";

                    _listener.Prefixes.Add(listenerString);
                    _listener.Start();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "错误信息");
            }
        }

        public void SendBackMsg(string cb, string result, HttpListenerResponse response)
        {
            try
            {
                // A null callback, or one with characters other than word characters, '$' and '.',
                // gets the plain JSON body; "cb1" or "ns.cb" pass the check.
                if (cb == null || !Regex.IsMatch(cb, @"^[\w$.]+$"))
                    response.ContentType = "application/x-json;charset=UTF-8";
                else
                {
                    response.ContentType = "text/javascript;charset=UTF-8";
                    // For example, cb "f" and result {"a":1} give f({"a":1});
                    result = (cb + "(" + result + ");");
                }

                // The response is not closed here; each caller closes it after this returns.
                var buffer = Encoding.UTF8.GetBytes(result);
                response.OutputStream.Write(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                // Write failures are only logged, and the caller still closes the response.
                Console.WriteLine(ex.Message);
            }
        }

        public void StartHandleRequest()
        {
            if (_listener == null)
            {
                this.InitLocalServer();
            }

            // There is one worker, so requests are served one at a time, and a dialog opened by a
            // handler holds up every later request.
            ThreadPool.QueueUserWorkItem(param =>
            {
                while (_listener != null)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Note: The GetContext method blocks while waiting for a request. 
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        // 监听器没有启动或已停止
                        break;
                    }
                    try
                    {
                        // A missing parameter leaves this null, and a null command matches no
                        // branch below.
                        string command = HttpUtility.UrlDecode(context.Request.QueryString["command"], Encoding.UTF8);

                        string strparams = HttpUtility.UrlDecode(context.Request.QueryString["params"], Encoding.UTF8);
                        if (!string.IsNullOrWhiteSpace(strparams))
                        {
                            // Every space is removed before the value goes to ReadKey.
                            strparams = strparams.Replace(" ", "");
                        }

                        // These are separate ifs rather than else-ifs, so after a matched branch
                        // closes the response, the unconditional Close after the last branch runs
                        // again.
                        if (command == "test")
                        {
                            test(context);
                            context.Response.Close();
                        }

                        if (command == "hello")
                        {
                            // This message box is modal on the worker thread, so the reply is sent
                            // only after it is dismissed.
                            MessageBox.Show("hello");
                            hello(context);
                            context.Response.Close();
                        }

                        // 读取身份证信息
                        if (command == "readidcard")
                        {
                            IDCardService idcardService = new IDCardService();
                            ResponseData jsonData = idcardService.ReadIDCard();
                            ReturnMessage(context, jsonData);

                            context.Response.Close();
                        }

                        // 读取 key
                        if (command == "readkey")
                        {
                            KeyService keyService = new KeyService();
                            ResponseData jsonData = keyService.ReadKey(strparams);
                            ReturnMessage(context, jsonData);
                            context.Response.Close();
                        }

                        // 读取图片
                        if (command == "readimage")
                        {
                            ResponseData jsonData = new ResponseData();

                            frmCamera formCamera = new frmCamera();

                            // The dialog stays modal on the worker thread until the user closes
                            // it.
                            DialogResult dialogResult = formCamera.ShowDialog();

                            // Any result other than OK, such as Cancel or closing the window, is
                            // reported as success false with no data.
                            if (dialogResult != DialogResult.OK)
                            {
                                jsonData.success = false;
                                jsonData.message = "取消拍照！";
                                jsonData.data = null;

                                formCamera.Dispose();
                                ReturnMessage(context, jsonData);
                                context.Response.Close();
                            }
                            else
                            {
                                jsonData = formCamera.GetImage();

                                formCamera.Dispose();
                                ReturnMessage(context, jsonData);
                                context.Response.Close();
                            }
                        }

                        // 没有或不认识的 command 也要关闭连接
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // Any handler exception still closes the connection, so the client is not
                        // left waiting.
                        context.Response.Close();
                    }
                }
            });
        }

        public void test(HttpListenerContext ctx)
        {
            ctx.Response.StatusCode = 200;
            ctx.Response.Headers.Set("Access-Control-Allow-Headers", @"client_id, Authorization, Access-Control-Allow-Headers, Origin, Accept, X-Requested-With, Content-Type, Access-Control-Request-Method, Access-Control-Request-Headers");
            // The body is the plain text "only test", which the JSONP wrapper turns into an
            // argument that is not quoted.
            SendBackMsg(ctx.Request.QueryString["callback"], "only test", ctx.Response);
        }


        public void hello(HttpListenerContext ctx)
        {
            // The JSON is built by hand, with success false and the local time string as data.
            var json = "{" +
                       "\"success\": false," +
                       "\"message\": \"测试hello！\"," +
                       "\"data\": \"" + DateTime.Now.ToString() + "\"" +
                       "}";
            SendBackMsg(ctx.Request.QueryString["callback"], json, ctx.Response);
        }

        public void ReturnMessage(HttpListenerContext ctx, object jsonData)
        {
            string json = JsonConvert.SerializeObject(jsonData);
            // The status is always 200, so a failure is only reported through the success field in
            // the body.
            ctx.Response.StatusCode = 200;
            ctx.Response.Headers.Set("Access-Control-Allow-Headers", @"client_id, Authorization, Access-Control-Allow-Headers, Origin, Accept, X-Requested-With, Content-Type, Access-Control-Request-Method, Access-Control-Request-Headers");

            SendBackMsg(ctx.Request.QueryString["callback"], json, ctx.Response);
        }
    }
}
