using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using SkiaSharp;
using Xunit;

namespace lanmenia.Tests
{
    /// <summary>
    /// Each job of the program from the host's start, as a user runs it.
    /// </summary>
    public class JobTests : IClassFixture<Server>
    {
        private readonly Server server;

        public JobTests(Server server)
        {
            this.server = server;
        }

        private static string Picked(Phone phone, string command, string answer)
        {
            phone.Type("ccbfundapp://" + command + "&nativeCallBack=picked");
            phone.Answer("picker", answer);
            return Regex.Match(phone.WaitFor(@"^\[eval\] picked\("), "fp://[0-9a-f]+").Value;
        }

        [Fact]
        public void AgreedPrivacyAgreementLeadsStraightHomeNextTime()
        {
            string data;
            using (var phone = new Phone(server).AtHome())
            {
                data = phone.Data;
            }
            using (var phone = new Phone(server, data))
            {
                Assert.Contains("/h/Home.do", phone.WaitFor(@"^\[page\] "));
            }
        }

        [Fact]
        public void GesturePasswordIsSetQueriedCheckedAndCleared()
        {
            using (var phone = new Phone(server).AtHome())
            {
                Assert.Equal("[eval] q(0)", phone.Call("quryGesturePassword", "q"));
                phone.Type("ccbfundapp://setGesturePassword?nativeCallBack=s");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage: labelTitle '请设置手势密码'");
                phone.Type("touch 1 2 3 6");
                phone.WaitFor("请再次设置解锁图案");
                phone.Type("touch 1 2 3 6");
                string userToken = Regex.Match(phone.WaitFor(@"^\[eval\] s\('0000','成功','"), "'([0-9a-f]{32})'").Groups[1].Value;
                Assert.Equal("[eval] q(1)", phone.Call("quryGesturePassword", "q"));

                phone.Type("ccbfundapp://checkGesturePassword?nativeCallBack=c");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage: labelTitle '请验证手势密码'");
                phone.Type("touch 1 2 3 6");
                Assert.Equal("[eval] c('0000','成功','" + userToken + "')", phone.WaitFor(@"^\[eval\] c\("));

                Assert.Equal("[eval] x('0000','成功','" + userToken + "')", phone.Call("clearGesturePassword", "x"));
                Assert.Equal("[eval] q(0)", phone.Call("quryGesturePassword", "q"));
            }
        }

        [Fact]
        public void GesturePasswordRulesMinimumLengthMismatchAndFiveTries()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("ccbfundapp://setGesturePassword?nativeCallBack=s");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage");
                phone.Type("touch 1 2 3");
                phone.WaitFor("labelTip '手势密码最少设置4位'");
                phone.Type("touch 1 2 3 6");
                phone.WaitFor("labelTip '请再次设置解锁图案'");
                phone.Type("touch 1 2 3 5");
                phone.WaitFor("labelTip '两次设置不一样，请重新设置'");
                phone.Type("touch 7 8 9 6");
                phone.WaitFor("labelTip '请再次设置解锁图案'");
                phone.Type("touch 7 8 9 6");
                phone.WaitFor(@"^\[eval\] s\('0000'");

                phone.Type("ccbfundapp://checkGesturePassword?nativeCallBack=c");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage");
                // 1 2 3 6 is wrong here because the stored pattern is 7 8 9 6.
                for (int left = 4; left >= 1; left--)
                {
                    phone.Type("touch 1 2 3 6");
                    phone.WaitFor("labelTip '手势密码错误，还可以试" + left + "次'");
                }
                phone.Type("touch 1 2 3 6");
                phone.Answer("密码错误次数过多", "1");
                Assert.StartsWith("[eval] c('0001','失败','", phone.WaitFor(@"^\[eval\] c\("));
            }
        }

        [Fact]
        public void GesturePasswordSkipForgetAndChangeLogin()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("ccbfundapp://setGesturePassword?nativeCallBack=s");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage");
                phone.Type("tap 跳过");
                Assert.Equal("[eval] s('0002','取消','')", phone.WaitFor(@"^\[eval\] s\("));

                phone.Type("ccbfundapp://setGesturePassword?nativeCallBack=s");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage");
                phone.Type("touch 1 5 9 6");
                phone.WaitFor("请再次设置解锁图案");
                phone.Type("touch 1 5 9 6");
                phone.WaitFor(@"^\[eval\] s\('0000'");

                phone.Type("ccbfundapp://checkGesturePassword?nativeCallBack=c");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage");
                phone.Type("tap 跳过");
                Assert.Equal("[eval] c('0002','取消','')", phone.WaitFor(@"^\[eval\] c\("));

                phone.Type("ccbfundapp://checkGesturePassword?nativeCallBack=c");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage");
                phone.Type("tap buttonChange");
                phone.Answer("使用其他账号信息登录", "1");
                Assert.StartsWith("[eval] c('0001','失败','", phone.WaitFor(@"^\[eval\] c\("));
                Assert.Equal("[eval] q(1)", phone.Call("quryGesturePassword", "q"));

                phone.Type("ccbfundapp://checkGesturePassword?nativeCallBack=c");
                phone.WaitFor(@"^\[screen\] GesturePasswordPage");
                phone.Type("tap 忘记手势密码");
                phone.Answer("忘记手势密码", "1");
                Assert.StartsWith("[eval] c('0001','失败','", phone.WaitFor(@"^\[eval\] c\("));
                Assert.Equal("[eval] q(0)", phone.Call("quryGesturePassword", "q"));
            }
        }

        [Fact]
        public void DataRequestUploadsPlainAndEncryptedFilesOverEitherChannel()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Shown(@"^\[imssdk\] ready");
                string note = Picked(phone, "filePicker?title=t&filetype=3&multi=0", Files.Note);
                phone.Type("ccbfundapp://scanIdCard?scanMode=true&showSwitch=false&nativeCallBack=id");
                phone.Answer("ID card", Files.Card);
                string photo = Regex.Match(phone.WaitFor(@"^\[eval\] id\("), "\"Photo1Path\":\"(fp://[0-9a-f]+)\"").Groups[1].Value;

                // Each handle in files is prefixed with a digit (1 before the photo, 0 before the
                // note), and handles are separated by commas.
                string reply = phone.Call("dataRequest?url=%2Fgmmob%2Fapp%2Fupload.do&data=a%3D1&signType=1&encType=1&signIdKey=&files=1" + photo + ",0" + note
                    + "&channelType=" + HttpUtility.UrlEncode("国密服务器"));
                string sha = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(Files.SmallPng)));
                Assert.Contains("\"sha256\":\"" + sha + "\"", reply);
                // 12 is the note's UTF-8 length: "hello " is 6 bytes and the two Chinese
                // characters are 3 bytes each.
                Assert.Contains("\"size\":12,", reply);

                // The note is picked again to get a handle for the second request.
                note = Picked(phone, "filePicker?title=t&filetype=3&multi=0", Files.Note);
                reply = phone.Call("dataRequest?url=%2Fgmmob%2Fapp%2Fupload.do&data=b%3D2&signType=1&encType=0&channelType=&signIdKey=&files=0" + note);
                // The plain-channel reply echoes the request path, the decoded form fields and the
                // uploaded files.
                Assert.StartsWith("[eval] cb(true,'',{\"path\":\"/gmmob/app/upload.do\",\"fields\":{\"b\":\"2\"},\"files\":[{\"name\":", reply);
            }
        }

        [Fact]
        public void ClientVerifyChecksInAgain()
        {
            using (var phone = new Phone(server).AtHome())
            {
                int checks = server.Lines.Count(l => l.Contains("clientVersionCheck.do"));
                Assert.Equal("[eval] v(true)", phone.Call("clientVerify", "v"));
                Assert.True(server.Lines.Count(l => l.Contains("clientVersionCheck.do")) > checks);
            }
        }

        [Fact]
        public void SavedDataIsReadBackWithItsTimestamp()
        {
            using (var phone = new Phone(server).AtHome())
            {
                Assert.Equal("[eval] cb(true)", phone.Call("saveData?key=k1&value=hello%20world&timestamp=1700000000"));
                Assert.Equal("[eval] cb(\"k1\",\"hello world\",\"1700000000\")", phone.Call("readData?key=k1"));
                Assert.Equal("[eval] cb(\"k2\",\"\",\"\")", phone.Call("readData?key=k2"));
            }
        }

        [Fact]
        public void SessionDataIsKeptForTheSessionAndDroppedWhenTheSessionCookieChanges()
        {
            using (var phone = new Phone(server).AtHome())
            {
                Assert.Equal("[eval] cb(true)", phone.Call("saveSessionData?key=s1&value=v1"));
                Assert.Equal("[eval] cb(\"s1\",\"v1\")", phone.Call("readSessionData?key=s1"));
                phone.Call("clientVerify");
                Assert.Equal("[eval] cb(\"s1\",\"\")", phone.Call("readSessionData?key=s1"));
            }
        }

        [Fact]
        public void LogEnableStartsTheLogFileThatLogfileListOffers()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("ccbfundapp://log?level=info&value=not-logged");
                Assert.Equal("[eval] cb(\"\")", phone.Call("logfileList"));
                Assert.Equal("[eval] cb(true)", phone.Call("logEnable?enabled=true"));
                phone.Type("ccbfundapp://log?level=warn&value=logged-line");
                Assert.Matches("^\\[eval\\] cb\\(\"nlog=fp://[0-9a-f]+\"\\)$", phone.Call("logfileList"));
                Assert.Equal("[eval] cb(false)", phone.Call("logEnable?enabled=false"));
                string log = File.ReadAllText(Path.Combine(phone.Data, ".local/share/logs/nlog.csv"));
                Assert.Contains("logged-line", log);
                Assert.DoesNotContain("not-logged", log);
            }
        }

        [Fact]
        public void SupportCommandAndIsProduct()
        {
            using (var phone = new Phone(server).AtHome())
            {
                Assert.Equal("[eval] cb(true)", phone.Call("supportCommand?funcName=dataRequest"));
                Assert.Equal("[eval] cb(false)", phone.Call("supportCommand?funcName=fly"));
                Assert.Equal("[eval] cb(true)", phone.Call("isProduct"));
            }
        }

        [Fact]
        public void ResetEnvironmentMakesTheNextStartAFirstRun()
        {
            string data;
            using (var phone = new Phone(server).AtHome())
            {
                data = phone.Data;
                Assert.Equal("[eval] cb()", phone.Call("resetEnvironment"));
            }
            using (var phone = new Phone(server, data))
            {
                phone.WaitFor(@"^\[screen\] MainPage: welcomeLayout$");
                phone.AtHome();
            }
            using (var phone = new Phone(server, data))
            {
                phone.WaitFor(@"^\[screen\] MainPage: adLayout$");
                phone.WaitFor(@"^\[page\] .*/h/Home\.do");
                phone.Type("tap buttonResetEnvironment");
                phone.WaitFor(@"^\[view\] buttonGoHome '跳过 1'");
            }
            using (var phone = new Phone(server, data))
            {
                phone.WaitFor(@"^\[screen\] MainPage: welcomeLayout$");
                phone.WaitFor(@"^\[page\] .*/privacy-agreement/");
            }
        }

        [Fact]
        public void ScanIdCardAnswersTheCardOrTheCancel()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("ccbfundapp://scanIdCard?scanMode=true&showSwitch=false&nativeCallBack=cb");
                phone.Answer("ID card scan", Files.Card);
                string card = phone.WaitFor(@"^\[eval\] cb\(");
                Assert.Contains("\"IsSuccess\":true", card);
                Assert.Contains("\"IdNum\":\"110101199001011234\"", card);
                Assert.Matches("\"Photo2Path\":\"fp://[0-9a-f]+\"", card);
                phone.Type("ccbfundapp://scanIdCard?scanMode=false&showSwitch=true&nativeCallBack=cb");
                phone.Answer("ID card photo", "");
                Assert.Contains("\"IsSuccess\":false", phone.WaitFor(@"^\[eval\] cb\("));
            }
        }

        [Fact]
        public void ReadFileContentAndThumbnailWithTheirSizeRules()
        {
            using (var phone = new Phone(server).AtHome())
            {
                string note = Picked(phone, "filePicker?title=t&filetype=3&multi=0", Files.Note);
                Assert.Equal("[eval] cb(true,\"\",\"aGVsbG8g5Z\\u002B66YeR\")", phone.Call("readFileContent?filePath=" + note + "&isEnc=false"));
                string huge = Picked(phone, "filePicker?title=t&filetype=3&multi=0", Files.Huge);
                Assert.Equal("[eval] cb(false,\"文件尺寸太大，文件尺寸限制不能超过1.4M\",\"\")",
                    Regex.Unescape(phone.Call("readFileContent?filePath=" + huge + "&isEnc=false")));

                string big = Picked(phone, "filePicker?title=t&filetype=3&multi=0", Files.BigPng);
                string thumbnail = Regex.Unescape(Regex.Match(phone.Call("readImageThumbnail?filePath=" + big + "&isEnc=false"), "cb\\(true,\"\",\"(.*)\"\\)").Groups[1].Value);
                using (var bitmap = SKBitmap.Decode(Convert.FromBase64String(thumbnail)))
                {
                    Assert.True(bitmap.Width < 600 && bitmap.Height < 600);
                }
                Assert.StartsWith("[eval] cb(true,\"\",\"AAAA", phone.Call("readImageThumbnail?filePath=" + huge + "&isEnc=false"));
                string small = Picked(phone, "filePicker?title=t&filetype=3&multi=0", Files.SmallPng);
                string same = Regex.Unescape(Regex.Match(phone.Call("readImageThumbnail?filePath=" + small + "&isEnc=false"), "cb\\(true,\"\",\"(.*)\"\\)").Groups[1].Value);
                Assert.Equal(File.ReadAllBytes(Files.SmallPng), Convert.FromBase64String(same));
            }
        }

        [Fact]
        public void FilePickerAndMediaPicker()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("ccbfundapp://filePicker?title=t&filetype=0,2&multi=1&nativeCallBack=cb");
                phone.Answer("sheet '请选择文件类型': 1\\) 图像文件 2\\) Png图像文件", "2");
                phone.Answer("file picker 't' \\(image/png\\)", Files.SmallPng + ";" + Files.Note);
                Assert.Matches("^\\[eval\\] cb\\(\"fp://[0-9a-f]+,fp://[0-9a-f]+\",\"small.png,note.txt\",\"image/png,text/plain\"\\)$", phone.WaitFor(@"^\[eval\] cb\("));

                phone.Type("ccbfundapp://mediaPicker?title=m&mediaType=1&nativeCallBack=cb");
                phone.Answer("media picker 'm': path of the photo taken with the camera", Files.SmallPng);
                Assert.Matches("^\\[eval\\] cb\\(\"fp://[0-9a-f]+\",\"small.png\",\"image/png\"\\)$", phone.WaitFor(@"^\[eval\] cb\("));
                phone.Type("ccbfundapp://mediaPicker?title=m&mediaType=2&nativeCallBack=cb");
                phone.Answer("video from the gallery", "");
                Assert.Equal("[eval] cb(\"\",\"\",\"\")", phone.WaitFor(@"^\[eval\] cb\("));
            }
        }

        [Fact]
        public void ShareFromTheCommandAndTheTitleBar()
        {
            using (var phone = new Phone(server).AtHome().Configured())
            {
                phone.Type("ccbfundapp://share?shareTitle=t1&shareType=0&shareParam=hello");
                Assert.Equal("[share] t1: hello", phone.WaitFor(@"^\[share\]"));
                string file = Picked(phone, "filePicker?title=t&filetype=3&multi=0", Files.Note);
                phone.Type("ccbfundapp://share?shareTitle=t3&shareType=2&shareParam=" + file);
                Assert.Matches(@"^\[share\] t3: file .*\.txt$", phone.WaitFor(@"^\[share\]"));
                phone.Type("https://news.fund-portal.example/articles/1");
                phone.WaitFor(@"^\[titlebar\] '基金资讯' .* share$");
                phone.Type("tap buttonShare");
                Assert.Equal("[share] 基金资讯: 好文分享：https://news.fund-portal.example/articles/", phone.WaitFor(@"^\[share\]"));
            }
        }

        [Fact]
        public void DropdownSelectAnswersTheChosenButtonOrTheCancel()
        {
            // buttonSep is %7C, so the buttons A|B|C are split at '|'. Answering a label returns
            // it, and a blank answer returns the cancel label "no".
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("ccbfundapp://dropdownSelect?title=pick&cancel=no&destruction=&buttonSep=%7C&buttons=A%7CB%7CC&nativeCallBack=cb");
                phone.Answer("sheet 'pick': 1\\) A 2\\) B 3\\) C cancel\\) no", "B");
                Assert.Equal("[eval] cb(\"B\")", phone.WaitFor(@"^\[eval\] cb\("));
                phone.Type("ccbfundapp://dropdownSelect?title=pick&cancel=no&destruction=&buttonSep=%7C&buttons=A%7CB%7CC&nativeCallBack=cb");
                phone.Answer("sheet 'pick'", "");
                Assert.Equal("[eval] cb(\"no\")", phone.WaitFor(@"^\[eval\] cb\("));
            }
        }

        [Fact]
        public void TelDialsAndOpenUrlOpensTheBrowser()
        {
            using (var phone = new Phone(server).AtHome())
            {
                Assert.Equal("[eval] cb()", phone.Call("tel?number=95533"));
                Assert.Contains("[dial] 95533", phone.Lines);
                Assert.Equal("[eval] cb()", phone.Call("openUrl?url=https%3A%2F%2Fwww.example.com%2Fa&mode=0"));
                Assert.Contains("[browser] SystemPreferred https://www.example.com/a", phone.Lines);
                Assert.Equal("[eval] cb()", phone.Call("openUrl?url=https%3A%2F%2Fwww.example.com%2Fb"));
                Assert.Contains("[browser] External https://www.example.com/b", phone.Lines);
            }
        }

        [Fact]
        public void ScreenCaptureIsBlockedOrNoticed()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Shown(@"^\[window\] watching for screenshots");
                phone.Type("screenshot");
                Assert.Equal("[toast] 当前屏幕可能已被截取，请注意！", phone.WaitFor(@"^\[toast\]"));
                Assert.Equal("[eval] cb()", phone.Call("disableScreenCapture"));
                phone.Type("record");
                phone.WaitFor(@"^\[record\] blocked");
                Assert.Equal("[eval] cb()", phone.Call("enableScreenCapture"));
                phone.Type("record");
                Assert.Equal("[toast] 当前屏幕可能正被录制，请注意！", phone.WaitFor(@"^\[toast\]"));
            }
        }

        [Fact]
        public void PageRedirectTransferSystemUrlsAndTheBackKey()
        {
            using (var phone = new Phone(server).AtHome().Configured())
            {
                phone.Type("ccbfundapp://pageRedirect?url=h%2FFund.do");
                Assert.StartsWith("[page] " + Phone.Prefix + "/h/Fund.do (cookie JSESSIONID=", phone.WaitFor(@"^\[page\]"));
                phone.Type("ccbfundapp://pageRedirect?url=");
                Assert.StartsWith("[page] " + Phone.Prefix + "/h/Home.do", phone.WaitFor(@"^\[page\]"));
                phone.Type("https://old.fund-portal.example/gmmob/h/Old.do");
                Assert.StartsWith("[page] " + Phone.Prefix + "/h/Old.do", phone.WaitFor(@"^\[page\]"));
                phone.Type("https://download.fund-portal.example/app.apk");
                Assert.Equal("[browser] External https://download.fund-portal.example/app.apk", phone.WaitFor(@"^\[browser\]"));
                phone.Type("back");
                Assert.StartsWith("[page] " + Phone.Prefix + "/h/Home.do", phone.WaitFor(@"^\[page\]"));
                phone.Type("back");
                Assert.Equal("[back] not handled by the app: the phone goes to the home screen", phone.WaitFor(@"^\[back\]"));
            }
        }

        [Fact]
        public void TitleBarFollowsTheThreePageTypes()
        {
            using (var phone = new Phone(server).AtHome().Configured())
            {
                phone.Type("https://news.fund-portal.example/notice");
                Assert.Equal("[titlebar] '基金公告' color #FF2E6FD8 back", phone.WaitFor(@"^\[titlebar\]"));
                phone.Type(Phone.Prefix + "/h/Fund.do");
                Assert.Equal("[titlebar] hidden", phone.WaitFor(@"^\[titlebar\]"));
                phone.Type("https://news.fund-portal.example/articles/7");
                Assert.Equal("[titlebar] '基金资讯' color #FFD8442E back share", phone.WaitFor(@"^\[titlebar\]"));
                phone.Type("tap buttonBack");
                Assert.StartsWith("[page] " + Phone.Prefix + "/h/Fund.do", phone.WaitFor(@"^\[page\]"));
                Assert.Equal("[titlebar] hidden", phone.WaitFor(@"^\[titlebar\]"));
                phone.Type("https://mall.fund-portal.example/a/b.html");
                Assert.Equal("[titlebar] '活动' color #FF333333", phone.WaitFor(@"^\[titlebar\]"));
            }
        }

        [Fact]
        public void NativeCommandsAreRefusedFromPagesOutsideTheApp()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("https://news.fund-portal.example/other");
                phone.WaitFor(@"^\[page\] https://news");
                phone.Type("ccbfundapp://supportCommand?funcName=tel&nativeCallBack=outside");
                phone.Type("ccbfundapp://pageRedirect?url=h%2FFund.do");
                phone.Type(Phone.Prefix + "-other/x");
                phone.WaitFor(@"-other/x");
                phone.Type("ccbfundapp://supportCommand?funcName=tel&nativeCallBack=outside");
                phone.Type(Phone.Prefix + "/h/Mine.do");
                phone.WaitFor(@"/h/Mine\.do");
                Assert.Equal("[eval] inside(true)", phone.Call("supportCommand?funcName=tel", "inside"));
                Assert.DoesNotContain(phone.Lines, l => l.Contains("outside(") || l.Contains("/h/Fund.do"));
            }
        }

        [Fact]
        public void AppLinksJumpToTheirPage()
        {
            using (var phone = new Phone(server).AtHome().Configured())
            {
                phone.Type("applink jalmera://web.fund-portal.example/gmmob/link?a=jump&p=" + HttpUtility.UrlEncode(Phone.Prefix + "/h/Link.do"));
                Assert.StartsWith("[page] " + Phone.Prefix + "/h/Link.do", phone.WaitFor(@"^\[page\]"));
                phone.Type("applink jalmera://web.fund-portal.example/gmmob/link?a=jump&A=jump&flag&flag&p=" + HttpUtility.UrlEncode(Phone.Prefix + "/h/Twice.do"));
                Assert.StartsWith("[page] " + Phone.Prefix + "/h/Twice.do", phone.WaitFor(@"^\[page\]"));
                phone.Type("applink jalmera://elsewhere.example/x?a=jump&p=" + HttpUtility.UrlEncode(Phone.Prefix + "/h/No.do"));
                Assert.Equal("[eval] cb(true)", phone.Call("isProduct"));
                Assert.DoesNotContain(phone.Lines, l => l.Contains("/h/No.do"));
            }
        }

        [Fact]
        public void ResumeNotifiesThePage()
        {
            using (var phone = new Phone(server).AtHome())
            {
                phone.Type("swipe 3");
                phone.WaitFor(@"^\[view\] mainLayout shown");
                phone.Type("sleep");
                phone.WaitFor(@"^\[keyboard\] closed");
                phone.Type("resume");
                Assert.Equal("[eval] teltevanCommon.pageEventNotify('onResume')", phone.WaitFor(@"^\[eval\]"));
            }
        }

        [Fact]
        public void RootedPhoneIsWarned()
        {
            string data = Directory.CreateTempSubdirectory("phone").FullName;
            Directory.CreateDirectory(Path.Combine(data, "system", "xbin"));
            File.WriteAllText(Path.Combine(data, "system", "xbin", "su"), "");
            using (var phone = new Phone(server, data))
            {
                phone.Answer("alert '警告信息': 你的手机有越狱安全风险，请注意！", "1");
                phone.WaitFor(@"^\[page\] .*/privacy-agreement/");
            }
            using (var phone = new Phone(server))
            {
                phone.WaitFor(@"^\[page\] .*/privacy-agreement/");
                Assert.DoesNotContain(phone.Lines, l => l.Contains("越狱"));
            }
        }
    }
}
