/*
 * Tests the network check step against a local HTTP server: the python diagserver script, a raw
 * socket that drops the connection mid-upload, or nothing listening at all. Each test points the
 * diagnostic URLs, timeout and PUT size at a free loopback port through Machine.SetAppSettings,
 * then reads the reports back from the zip. The cases cover three timed uploads and downloads for
 * each side, every attempt failing with no server, a dropped connection failing three attempts, a
 * stored proxy with its encrypted password, and invalid settings that make NetworkCheck.Check
 * return false with a logged reason.
 */
using DocabLogCollector;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class NetworkCheckTests : InstalledTest
{
    private readonly int port;
    private Process server;

    public NetworkCheckTests()
    {
        // Port 0 lets the OS pick a free port, which is released straight away so that the server
        // or listener of each test can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        UseServer($"http://localhost:{port}");
    }

    private void UseServer(string url, string timeout = "10")
    {
        // A PUT size of 8 keeps each upload small.
        Machine.SetAppSettings("DiagnosticUploadURL", url + "/upload", "DiagnosticDownloadURL", url + "/download",
            "NetworkTimeout", timeout, "NetworkPutDataSize", "8");
    }

    private void StartServer()
    {
        // Standard output is redirected so that the run starts only after the script has written
        // its first line.
        server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Machine.Stubs, "diagserver.py")}\" {port} 4") { UseShellExecute = false, RedirectStandardOutput = true });
        server.StandardOutput.ReadLine();
    }

    public override void Dispose()
    {
        // Killed only if it is still running, before the base class uninstalls everything.
        if (server != null && !server.HasExited)
            server.Kill();
        base.Dispose();
    }

    [Fact]
    public void CheckTimesThreeUploadsAndDownloadsForEachSide()
    {
        StartServer();
        var zip = Machine.Collect(form, "cbxNetworkCheck");
        foreach (var side in new[] { "クライアント", "サーバー" })
        {
            var report = Machine.ReadEntry(zip, $"ネットワーク診断結果（{side}）/NetworkCheck.txt");
            Assert.Matches("^id：[0-9a-f]{32}", report);
            Assert.Contains("プロキシ設定：なし", report);
            Assert.Contains("アップロード", report);
            Assert.Contains("ダウンロード", report);
            // Three uploads and three downloads give six OK results; each direction reaches its
            // third attempt and prints one average.
            Assert.Equal(6, Regex.Matches(report, "結果：OK").Count);
            Assert.Equal(2, Regex.Matches(report, "実行回数：3回目").Count);
            Assert.Equal(2, Regex.Matches(report, @"平均：\d+\.\d{3}秒").Count);
        }
    }

    [Fact]
    public void EachAttemptFailsWithTheServerStopped()
    {
        // No server is started, so nothing listens on the port.
        var zip = Machine.Collect(form, "cbxNetworkCheck");
        var report = Machine.ReadEntry(zip, "ネットワーク診断結果（クライアント）/NetworkCheck.txt");
        Assert.Equal(6, Regex.Matches(report, "結果：System.Net.WebException").Count);
        // With every attempt failed, both averages print as zero.
        Assert.Equal(2, Regex.Matches(report, "平均：0.000秒").Count);
    }

    [Fact]
    public void AConnectionDroppedWhileTheUploadIsWrittenFailsThatAttemptOnly()
    {
        // Answers before it reads the request's body, then drops the connection.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                    using (var client = listener.AcceptSocket())
                    {
                        var request = "";
                        var buffer = new byte[65536];
                        int read;
                        // Reads only up to the end of the headers, so the request body stays
                        // unread.
                        while (!request.Contains("\r\n\r\n") && (read = client.Receive(buffer)) > 0)
                            request += Encoding.ASCII.GetString(buffer, 0, read);
                        // Declares 100000 body bytes, sends four, then stops sending.
                        client.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\nxxxx"));
                        client.Shutdown(SocketShutdown.Send);
                        // The pause comes before the socket is disposed, which closes the
                        // connection.
                        Thread.Sleep(200);
                    }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }) { IsBackground = true }.Start();
        // Far more than the connection holds unread.
        Machine.SetAppSettings("NetworkPutDataSize", "16384");
        try
        {
            var zip = Machine.Collect(form, "cbxNetworkCheck");
            var report = Machine.ReadEntry(zip, "ネットワーク診断結果（クライアント）/NetworkCheck.txt");
            // Three attempts fail with IOException, and both averages are still printed.
            Assert.Equal(3, Regex.Matches(report, "結果：System.IO.IOException").Count);
            Assert.Equal(2, Regex.Matches(report, @"平均：\d+\.\d{3}秒").Count);
        }
        finally
        {
            // Stopping the listener makes AcceptSocket throw, which ends the thread.
            listener.Stop();
        }
    }

    [Fact]
    public void StoredProxyCarriesTheRequestsAndItsPasswordIsDecrypted()
    {
        StartServer();
        // Nothing answers at this host: only the proxy can.
        UseServer("http://diag.invalid");
        using (var key = Registry.LocalMachine.CreateSubKey(Machine.ClientKey))
        {
            // Mode 2 is what the report below shows as the application's own proxy setting.
            key.SetValue("ProxyUserMode", 2, RegistryValueKind.DWord);
            key.SetValue("ProxyAddress", "127.0.0.1");
            key.SetValue("ProxyPort", port.ToString());
            key.SetValue("ProxyAuthenticationRequired", 1, RegistryValueKind.DWord);
            key.SetValue("ProxyAuthenticationAccount", "proxyuser");
            key.SetValue("ProxyAuthenticationPassword", Machine.StoredPassword);
        }
        // Checks that the stored value decrypts as expected before the run depends on it.
        Assert.Equal("秘密secret", Common.DecryptRijndael(Machine.StoredPassword));

        var zip = Machine.Collect(form, "cbxNetworkCheck");
        var report = Machine.ReadEntry(zip, "ネットワーク診断結果（クライアント）/NetworkCheck.txt");
        Assert.Contains("プロキシ設定：どこでもキャビネットの設定", report);
        Assert.Contains($"プロキシURL：http://127.0.0.1:{port}/", report);
        Assert.Equal(6, Regex.Matches(report, "結果：OK").Count);
        // The log shows the password only as asterisks.
        Assert.Contains("プロキシ認証パスワード設定検出: ********", File.ReadAllText(Path.ChangeExtension(zip, ".log")));
    }

    [Fact]
    public void MissingOrMalformedSettingsAreLoggedAndFailTheStep()
    {
        // Initializes a run directly, so that Check has a log file without going through the form.
        Machine.StartRun();
        var cases = new[]
        {
            new[] { "DiagnosticUploadURL", null, "ネットワーク診断（アップロード）のURLが設定されていません" },
            new[] { "DiagnosticDownloadURL", "download", "ネットワーク診断（ダウンロード）のURL'download'の形式が不正です" },
            new[] { "NetworkTimeout", "0", "有効なネットワーク診断のタイムアウト値が設定されていません" },
            new[] { "NetworkPutDataSize", "many", "有効なネットワーク診断のPUTデータサイズが設定されていません" },
        };
        foreach (var c in cases)
        {
            // All four settings are reset on each case, so only one of them is bad at a time.
            UseServer($"http://localhost:{port}");
            Machine.SetAppSettings(c[0], c[1]);
            // c[0] becomes the assertion message, naming the setting that failed.
            Assert.False(NetworkCheck.Check("id", true), c[0]);
            Assert.Contains(c[2], Machine.ReadLog());
        }
        // A direct run leaves its work folder, so the test removes it.
        Directory.Delete(Common.OutputPath, true);
    }
}
