/*
 * Integration tests that drive one WatchTask over HTTP on localhost:60089/eic/ with command,
 * params and callback query values and check the answers. SOFTKEY_FILE, IDCARD_FILE and
 * CAMERA_IMAGE are set to files under the stubs folder before each request. Commands that open a
 * window go through AskThroughWindow, which finds the form, acts on it on its own thread, then
 * waits for the reply.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

// 监听器一次只答一个请求，开窗口的测试不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 软件助手.Tests
{
    public class WatchTaskTests
    {
        /// <summary>
        /// Climbs four folders up from the test output folder; the trailing slash lets file names
        /// be appended with +.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/"));

        // 所有测试共用一个 WatchTask：端口 60089 上第二个监听器会失败
        static WatchTaskTests()
        {
            // A static constructor runs once before the first test, so every test shares this
            // listener.
            new WatchTask().StartHandleRequest();
        }

        static string Get(string query)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // The query is sent as given, so callers percent-encode values: pwd%3Da1b2c3d4
                // keeps the = inside the params value instead of starting a new pair.
                return client.DownloadString("http://localhost:60089/eic/?" + query);
            }
        }

        static JObject Ask(string query)
        {
            return JObject.Parse(Get(query));
        }

        // 请求会打开一个窗口：找到它，在它自己的线程上操作，再取回答
        static JObject AskThroughWindow(string query, Action<Form> act)
        {
            // The answer comes only after the window is handled, so the request runs on the thread
            // pool while this thread looks for the form.
            Task<string> answer = Task.Run(() => Get(query));
            Form form = null;
            // Polls at most 200 times at 100 ms, about 20 seconds, before the NotNull check fails.
            for (int i = 0; i < 200 && form == null; i++)
            {
                Thread.Sleep(100);
                // ToArray copies OpenForms first because the window's thread may change it during
                // the search.
                form = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Visible && f.IsHandleCreated);
            }
            Assert.NotNull(form);
            // WinForms controls must be touched on the thread that created them; Invoke runs act
            // there and waits for it.
            form.Invoke((Action)(() => act(form)));
            // Waits at most 20 seconds so a missing answer fails the test instead of hanging it.
            Assert.True(answer.Wait(20000));
            return JObject.Parse(answer.Result);
        }

        [Fact]
        public void SetwinTopPinsTheWindowToTheDesktop()
        {
            using (Form form = new Form())
            {
                new PulicFromFunction().setwinTop(form.Handle);
            }
        }

        [Fact]
        public void TestAnswersWithAndWithoutCallback()
        {
            Assert.Equal("only test", Get("command=test"));
            // A callback name wraps the text as cb(...); while a name with a space is ignored and
            // the plain text comes back.
            Assert.Equal("cb(only test);", Get("command=test&callback=cb"));
            Assert.Equal("only test", Get("command=test&callback=my%20callback"));
        }

        [Fact]
        public void HelloAnswersAfterTheMessageBoxIsClosed()
        {
            // The hello answer is expected only once its window has been closed.
            JObject answer = AskThroughWindow("command=hello", form => form.Close());
            Assert.Equal("测试hello！", (string)answer["message"]);
        }

        [Fact]
        public void ReadKeyReadsTheDongleWithAnEightCharacterPassword()
        {
            Environment.SetEnvironmentVariable("SOFTKEY_FILE", Stubs + "softkey.txt");
            JObject answer = Ask("command=readkey&params=pwd%3Da1b2c3d4");
            Assert.True((bool)answer["success"]);
            Assert.Equal("软件助手加密锁测试文本", (string)answer["data"]);
        }

        [Fact]
        public void ReadKeyReadsTheDongleWithKeyThenSeed()
        {
            string dongle = Path.GetTempFileName();
            File.WriteAllText(dongle, "key12345seed6789\n锁里的字\n");
            Environment.SetEnvironmentVariable("SOFTKEY_FILE", dongle);
            // The whole 16-character password equals the first line of the temporary file;
            // File.Delete is skipped if an assertion fails first.
            Assert.Equal("锁里的字", (string)Ask("command=readkey&params=pwd%3Dkey12345seed6789")["data"]);
            File.Delete(dongle);
        }

        [Fact]
        public void ReadKeyAnswersWrongParamsWithTheirMessages()
        {
            Environment.SetEnvironmentVariable("SOFTKEY_FILE", Stubs + "softkey.txt");
            Assert.Equal("加密锁读取参数不正确", (string)Ask("command=readkey&params=key%3Da1b2c3d4")["message"]);
            Assert.Equal("加密锁读取参数不正确", (string)Ask("command=readkey&params=pw")["message"]);
            Assert.Equal("加密锁读取参数不正确", (string)Ask("command=readkey")["message"]);
            // Six characters fail the password check, while eight characters with one wrong reach
            // the dongle and fail with an error code.
            Assert.Equal("加密锁读取密码不符合要求", (string)Ask("command=readkey&params=pwd%3Da1b2c3")["message"]);
            string wrong = (string)Ask("command=readkey&params=pwd%3Da1b2c3d5")["message"];
            Assert.StartsWith("读取加密锁信息失败，错误代码：", wrong);
            Assert.EndsWith(";读取字符串长度错误", wrong);
        }

        [Fact]
        public void ReadIDCardAnswersTheCardOnTheReader()
        {
            Environment.SetEnvironmentVariable("IDCARD_FILE", Stubs + "idcard.txt");
            JObject answer = Ask("command=readidcard");
            Assert.True((bool)answer["success"]);
            Assert.Equal("张三", (string)answer["data"]["Name"]);
            Assert.Equal("110101199001011234", (string)answer["data"]["IDCardNo"]);
        }

        [Fact]
        public void ReadIDCardWithNoCardAnswersTheFailure()
        {
            Environment.SetEnvironmentVariable("IDCARD_FILE", Stubs + "no-card.txt");
            JObject answer = Ask("command=readidcard");
            Assert.False((bool)answer["success"]);
            // This prefix is the message ReadIDCard sets when Syn_ReadMsg returns nonzero.
            Assert.StartsWith("读取身份证信息失败，错误代码：", (string)answer["message"]);
        }

        [Fact]
        public void ReadImageAnswersThePictureTaken()
        {
            Environment.SetEnvironmentVariable("CAMERA_IMAGE", Stubs + "camera.png");
            JObject answer = AskThroughWindow("command=readimage",
                form => form.Controls.OfType<Button>().First(b => b.Text == "拍照").PerformClick());
            Assert.True((bool)answer["success"]);
            using (Image photo = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)answer["data"]))))
            using (Image sample = Image.FromFile(Stubs + "camera.png"))
            {
                Assert.Equal(ImageFormat.Jpeg, photo.RawFormat);
                // The photo comes back as JPEG though the sample is a PNG, but with the same size.
                Assert.Equal(sample.Size, photo.Size);
            }
        }

        [Fact]
        public void ReadImageClosedAnswersCancel()
        {
            Environment.SetEnvironmentVariable("CAMERA_IMAGE", Stubs + "camera.png");
            JObject answer = AskThroughWindow("command=readimage", form => form.Close());
            Assert.False((bool)answer["success"]);
            Assert.Equal("取消拍照！", (string)answer["message"]);
        }
    }
}
