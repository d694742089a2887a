/*
 * Start-up tests run a Phone against one shared Server and wait for log lines that match regular
 * expressions. Reading phone.Data inside a first using block and passing it to a second Phone
 * starts a later run on the same stored data. Comparing the two runs separates first-run behaviour
 * from repeat-run behaviour.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace lanmenia.Tests
{
    public class StartTests : IClassFixture<Server>
    {
        /// <summary>
        /// xUnit creates one Server through IClassFixture and shares it with every test in this
        /// class.
        /// </summary>
        private readonly Server server;

        public StartTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void FirstRunShowsTheWelcomeCarouselAndLaterRunsTheSplash()
        {
            string data;
            using (var phone = new Phone(server))
            {
                // Captured before disposal so that the second Phone below reuses this run's
                // storage.
                data = phone.Data;
                phone.WaitFor(@"^\[screen\] MainPage: welcomeLayout$");
                phone.WaitFor(@"^\[page\] .*/privacy-agreement/");
            }
            using (var phone = new Phone(server, data))
            {
                // With stored data from the first run, the repeat run shows adLayout instead of
                // welcomeLayout.
                phone.WaitFor(@"^\[screen\] MainPage: adLayout$");
                phone.WaitFor(@"^\[view\] buttonGoHome '跳过 4'");
            }
        }

        [Fact]
        public void NativeCommandIsAnsweredThroughEval()
        {
            using (var phone = new Phone(server))
            {
                phone.WaitFor(@"^\[page\] .*/privacy-agreement/");
                // A supported function name answers true through the eval callback, and an unknown
                // one answers false.
                Assert.Equal("[eval] cb(true)", phone.Call("supportCommand?funcName=tel"));
                Assert.Equal("[eval] cb(false)", phone.Call("supportCommand?funcName=nothing"));
            }
        }

        [Fact]
        public void NoServerPromptsAndRetries()
        {
            // With a null server, no server can be reached. The same prompt is answered twice,
            // which shows that answering it retries and then fails again.
            using (var phone = new Phone(null))
            {
                phone.Answer("所有服务器无法访问", "");
                phone.Answer("所有服务器无法访问", "");
            }
        }

        [Fact]
        public void StartReachesHomeAndAppliesTheServerConfig()
        {
            string data;
            using (var phone = new Phone(server))
            {
                data = phone.Data;
                phone.AtHome();
                phone.Shown(@"^\[imssdk\] ready");
                phone.Type("swipe 3");
                phone.WaitFor(@"^\[view\] mainLayout shown");
                // Waiting for the ad image request ensures the image is downloaded before the file
                // check and the second run depend on it.
                server.WaitFor(@"^\[server\] GET /gmmob/ad/open\.png");
                phone.Type("https://news.fund-portal.example/notice");
                phone.WaitFor(@"^\[titlebar\] '基金公告' color #FF2E6FD8 back$");
            }
            Assert.Contains(server.Lines, l => l.StartsWith("[server] client info: p1=4 p2=weldavan"));
            // Exactly one png under Documents/image shows that the ad image is cached once in the
            // phone's storage.
            Assert.Single(Directory.GetFiles(Path.Combine(data, "Documents", "image"), "*.png", SearchOption.AllDirectories));
            using (var phone = new Phone(server, data))
            {
                // The second run shows the ad from the cached png file.
                phone.WaitFor(@"^\[view\] adImage image .*\.png$");
                phone.WaitFor(@"^\[page\] .*/h/Home\.do");
            }
        }

        [Fact]
        public void VersionCheckFailsOverToTheNextChannel()
        {
            // The URL at a free port is listed first, so the version check fails on it and must go
            // on to the live server's URL listed second.
            string dead = "http://127.0.0.1:" + Server.FreePort() + "/gmmob";
            using (var phone = new Phone(server, serverUrlList: dead + ",http://127.0.0.1:" + server.HttpPort + "/gmmob"))
            {
                phone.WaitFor(@"^\[page\] .*/privacy-agreement/");
            }
        }
    }
}
