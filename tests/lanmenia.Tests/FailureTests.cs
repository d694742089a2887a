/*
 * Tests of failure paths and of two pure helpers: a data request made after the shared server has
 * stopped, each named runtime environment's secure-channel address, and NativeCommand's query and
 * command parsing. Only the first test uses a phone and the server fixture; the others call static
 * members directly.
 */
using System.Threading.Tasks;
using com.weldavan.client;
using Xunit;

namespace lanmenia.Tests
{
    public class FailureTests : IClassFixture<Server>
    {
        private readonly Server server;

        public FailureTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public async Task FailingDataRequestPromptsOffersTheLogAndGivesUp()
        {
            using (var phone = new Phone(server).AtHome())
            {
                // Logging is turned on first, so there is a log file for the later "share the log"
                // choice to offer.
                Assert.Equal("[eval] cb(true)", phone.Call("logEnable?enabled=true"));
                // Stopping the fixture's server makes every later request from this phone fail.
                await server.Stop();
                phone.Type("ccbfundapp://dataRequest?url=%2Fgmmob%2Fapp%2Fq.do&data=a%3D1&signType=1&encType=1&channelType=&signIdKey=&nativeCallBack=cb");
                // The test expects the retry prompt three times, each answered 1 (retry), before
                // the app reports that no server can be reached.
                for (int i = 0; i < 3; i++)
                {
                    phone.Answer("服务器调用失败:服务器调用失败 — 1\\) 重新尝试 2\\) 取消", "1");
                }
                phone.Answer("所有服务器无法访问 — 1\\) 分享日志 2\\) 取消", "1");
                // Choosing 1 shares the NLog CSV kept under the phone's data folder, which exists
                // only because of the logEnable call above.
                Assert.EndsWith("/.local/share/logs/nlog.csv", phone.WaitFor(@"^\[share\] 当前日志: file "));
                // The failure prompt is answered 2 (cancel), and the page's callback then gets
                // false, an empty message and an empty object.
                phone.Answer("服务器调用失败", "2");
                Assert.Equal("[eval] cb(false,'',{})", phone.WaitFor(@"^\[eval\] cb\("));
            }
        }
    }

    public class RuntimeEnvironmentTests
    {
        [Fact]
        public void EachEnvironmentsSecureChannelPortIsTheOneOfItsServerUrl()
        {
            foreach (var name in new[] { "建信生产", "建信灰度生产", "建信云生产" })
            {
                var environment = RuntimeEnvironment.GetInstance(name);
                Assert.Contains(environment.ServerUrlPrefix, n => n.Value.StartsWith("guomi://" + environment.ImsServerUrl + ":" + environment.ImsPort + "/"));
            }
        }
    }

    public class NativeCommandTests
    {
        [Fact]
        public void ParseUrlDataEdgeCases()
        {
            // Trace: a appears twice and the later 2 wins, a bare key such as flag maps to an
            // empty string, d keeps everything after its first '=' (x=y), and with false the %41
            // stays undecoded; with true it becomes A.
            var data = NativeCommand.parseUrlData("a=1&flag&empty=&a=2&d=x=y&e=%41", false);
            Assert.Equal("2", data["a"]);
            Assert.Equal("", data["flag"]);
            Assert.Equal("", data["empty"]);
            Assert.Equal("x=y", data["d"]);
            Assert.Equal("%41", data["e"]);
            Assert.Equal("A", NativeCommand.parseUrlData("e=%41", true)["e"]);
        }

        [Fact]
        public void ParseCommandTakesTheCallbackOutAndRefusesUnknownCommands()
        {
            // parseCommand decodes values (a%20b becomes "a b") and moves nativeCallBack out of
            // Params into CallBack.
            var command = NativeCommand.parseCommand("readData?key=a%20b&nativeCallBack=cb");
            Assert.Equal(NativeCommand.CommandType.readData, command.Command);
            Assert.Equal("a b", command.Params["key"]);
            Assert.Equal("cb", command.CallBack);
            Assert.False(command.Params.ContainsKey("nativeCallBack"));

            var bare = NativeCommand.parseCommand("isProduct");
            Assert.Equal(NativeCommand.CommandType.isProduct, bare.Command);
            Assert.Equal("", bare.CallBack);
            Assert.Empty(bare.Params);

            // An unknown command name and an empty string both give null rather than a command.
            Assert.Null(NativeCommand.parseCommand("fly?x=1"));
            Assert.Null(NativeCommand.parseCommand(""));
            // A key followed by '=' and nothing else keeps an empty value.
            Assert.Equal("", NativeCommand.parseCommand("log?level=info&value=").Params["value"]);
        }
    }
}
