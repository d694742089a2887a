using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace lanmenia.Tests
{
    /// <summary>
    /// The fund server stand-in, in-process on free loopback ports, with its own certificate folder.
    /// </summary>
    public sealed class Server : IAsyncLifetime
    {
        private readonly List<string> lines = new List<string>();

        public FundServer.FundServer Instance { get; private set; }
        public int HttpPort { get; } = FreePort();
        public int HttpsPort { get; } = FreePort();
        public string CertFolder { get; } = Directory.CreateTempSubdirectory("certs").FullName;

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task InitializeAsync() => await Restart();

        /// <summary>
        /// A new server on the same ports: the keys it issued before are gone.
        /// </summary>
        public async Task Restart()
        {
            if (Instance != null)
            {
                await Instance.StopAsync();
            }
            Instance = new FundServer.FundServer(HttpPort, HttpsPort, Path.Combine(AppContext.BaseDirectory, "server-settings.json"), CertFolder);
            Instance.Printed += line =>
            {
                lock (lines)
                {
                    lines.Add(line);
                }
            };
            await Instance.StartAsync();
        }

        public List<string> Lines
        {
            get
            {
                lock (lines)
                {
                    return lines.ToList();
                }
            }
        }

        public string WaitFor(string pattern, int seconds = 30)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                var line = Lines.FirstOrDefault(l => Regex.IsMatch(l, pattern));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("the server printed no line matching " + pattern + ":\n" + string.Join("\n", Lines));
        }

        /// <summary>
        /// The server goes down: every call to it fails.
        /// </summary>
        public async Task Stop()
        {
            await Instance.StopAsync();
            Instance = null;
        }

        public async Task DisposeAsync()
        {
            if (Instance != null)
            {
                await Instance.StopAsync();
            }
        }
    }

    /// <summary>
    /// The stand-in Android host started as a user starts it, on a fresh phone data folder,
    /// driven by typed lines; what the phone shows is read back line by line.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private static readonly string HostDll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/AndroidHost/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0/AndroidHost.dll"));

        private readonly Process process;
        private readonly List<string> lines = new List<string>();
        private int read;

        public string Data { get; }

        public Phone(Server server, string data = null, string serverUrlList = null, string display = null)
        {
            Data = data ?? Directory.CreateTempSubdirectory("phone").FullName;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(HostDll);
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(Data);
            if (display != null)
            {
                info.ArgumentList.Add("--display");
                info.ArgumentList.Add(display);
            }
            if (server != null)
            {
                string config = Path.Combine(Data, "client-config.json");
                File.WriteAllText(config, "{\"BaseConfig\":[{\"Name\":\"ServerUrlList\",\"Value\":\"" + (serverUrlList ?? "http://127.0.0.1:" + server.HttpPort + "/gmmob") + "\"}]}");
                info.ArgumentList.Add("--config");
                info.ArgumentList.Add(config);
                info.ArgumentList.Add("--certs");
                info.ArgumentList.Add(server.CertFolder);
            }
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    lock (lines)
                    {
                        lines.Add(e.Data);
                        Monitor.PulseAll(lines);
                    }
                }
            };
            process.BeginOutputReadLine();
        }

        public const string Prefix = "https://web.fund-portal.example/gmmob";

        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits for a line shown at any time, in whatever order it came.
        /// </summary>
        public string Shown(string pattern)
        {
            int mark = read;
            read = 0;
            try
            {
                return WaitFor(pattern);
            }
            finally
            {
                read = Math.Max(read, mark);
            }
        }

        /// <summary>
        /// Waits for the next line shown (after those already read) that matches the pattern.
        /// </summary>
        public string WaitFor(string pattern, int seconds = 30)
        {
            var regex = new Regex(pattern);
            var until = DateTime.Now.AddSeconds(seconds);
            lock (lines)
            {
                while (true)
                {
                    for (; read < lines.Count; read++)
                    {
                        if (regex.IsMatch(lines[read]))
                        {
                            return lines[read++];
                        }
                    }
                    var left = until - DateTime.Now;
                    if (left <= TimeSpan.Zero || process.HasExited && read >= lines.Count)
                    {
                        throw new Xunit.Sdk.XunitException("no line matching " + pattern + " in:\n" + string.Join("\n", lines));
                    }
                    Monitor.Wait(lines, left);
                }
            }
        }

        /// <summary>
        /// Waits for a question (alert, sheet, picker) matching the pattern and answers it.
        /// </summary>
        public string Answer(string pattern, string answer)
        {
            string question = WaitFor(@"^\[ask\] .*" + pattern);
            Type(answer);
            return question;
        }

        /// <summary>
        /// Runs a native command as the page calls it and returns the script it answers with.
        /// </summary>
        public string Call(string command, string callback = "cb")
        {
            Type("ccbfundapp://" + command + (command.Contains("?") ? "&" : "?") + "nativeCallBack=" + callback);
            return WaitFor(@"^\[eval\] " + callback + @"\(");
        }

        /// <summary>
        /// From the start to the privacy agreement page (a fresh phone), agreed, to the home page.
        /// </summary>
        public Phone AtHome()
        {
            WaitFor(@"^\[page\] .*/privacy-agreement/index\.html");
            Type("ccbfundapp://agreePrivacyAgreement?agreementVersion=1");
            WaitFor(@"^\[page\] .*/h/Home\.do");
            return this;
        }

        /// <summary>
        /// Past the welcome carousel, with the server's client config applied (its ad image is
        /// downloaded last).
        /// </summary>
        public Phone Configured()
        {
            Type("swipe 3");
            WaitFor(@"^\[view\] mainLayout shown");
            Shown(@"^\[titlebar\] hidden");
            string images = Path.Combine(Data, "Documents", "image");
            for (int i = 0; i < 300 && !(Directory.Exists(images) && Directory.GetFiles(images, "*.png", SearchOption.AllDirectories).Any()); i++)
            {
                Thread.Sleep(100);
            }
            return this;
        }

        /// <summary>
        /// Everything shown so far.
        /// </summary>
        public List<string> Lines
        {
            get
            {
                lock (lines)
                {
                    return lines.ToList();
                }
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill(true);
            }
            process.WaitForExit();
        }
    }
}
