/*
 * Runs a network diagnostic that times three uploads and three downloads against configured URLs
 * and writes the results to NetworkCheck.txt in an output folder. Check validates the settings,
 * loads registry values, sets a certificate check, then calls DoCheck twice on one shared writer:
 * POST to the upload URL, then GET to the download URL. DoCheck resolves the proxy through
 * GetProxy on the first attempt only, tags every request with a user agent from SetUserAgent, and
 * logs each attempt's times and result, then the average of the successful attempts. GetProxy
 * picks between the request's default proxy and one built from stored address and port, based on a
 * user mode value.
 */
using System;
using System.Net;
using System.IO;

namespace DocabLogCollector {
    public class NetworkCheck {
        /// <summary>ランダムの最大値</summary>
        private const int RANDOM_MAX = 100 * 1000;
        /// <summary>実行回数</summary>
        private const int TEST_COUNT = 3;
        /// <summary>
        /// バッファサイズ
        /// </summary>
        private const int BUFFER_SIZE = 4096;

        /// <summary>
        /// ネットワーク診断
        /// </summary>
        /// <param name="id">IDシリアル</param>
        /// <param name="isClient">クライアント種別（True=クライアント、False=サーバー）</param>
        /// <returns>処理結果</returns>
        public static bool Check(string id, bool isClient)
        {
            // The output folder depends on isClient; a null from MakeOutputFolder ends the check
            // with false before any setting is read.
            string rootpath = "";
            if (isClient)
            {
                rootpath = Common.MakeOutputFolder("ネットワーク診断結果（クライアント）");
                if (rootpath == null)
                {
                    return false;
                }
            }
            else
            {
                rootpath = Common.MakeOutputFolder("ネットワーク診断結果（サーバー）");
                if (rootpath == null)
                {
                    return false;
                }
            }

            // -1 is passed as the default for both numbers, so the later checks reject a missing
            // setting as well as zero or negative values.
            string upurl = Common.AppSetting("DiagnosticUploadURL");
            string dlurl = Common.AppSetting("DiagnosticDownloadURL");
            int timeout = Common.AppSetting<int>("NetworkTimeout", -1);
            int putsize = Common.AppSetting<int>("NetworkPutDataSize", -1);

            // サーバー種別とプロキシ設定以外のレジストリからの取得を行う
            RegistryItem.GetDocabSettings(isClient);

            // Each failed check logs and returns false before the result file is opened, so a bad
            // configuration leaves no NetworkCheck.txt.
            if (string.IsNullOrEmpty(upurl)) {
                Common.WriteLog("ネットワーク診断（アップロード）のURLが設定されていません");
                return false;
            }
            if (!Uri.IsWellFormedUriString(upurl, UriKind.Absolute))
            {
                Common.WriteLog("ネットワーク診断（アップロード）のURL'{0}'の形式が不正です", upurl);
                return false;
            }
            if (string.IsNullOrEmpty(dlurl)) {
                Common.WriteLog("ネットワーク診断（ダウンロード）のURLが設定されていません");
                return false;
            }
            if (!Uri.IsWellFormedUriString(dlurl, UriKind.Absolute))
            {
                Common.WriteLog("ネットワーク診断（ダウンロード）のURL'{0}'の形式が不正です", dlurl);
                return false;
            }
            // timeout is in seconds and putsize in KB; DoCheck multiplies them by 1000 and 1024.
            if (timeout <= 0) {
                Common.WriteLog("有効なネットワーク診断のタイムアウト値が設定されていません");
                return false;
            }
            if (putsize <= 0) {
                Common.WriteLog("有効なネットワーク診断のPUTデータサイズが設定されていません");
                return false;
            }

            string netcheckFilePath = Path.Combine(rootpath, "NetworkCheck.txt");

            // The file is overwritten on every run, and the using block closes it on both the
            // normal and the false-return paths.
            using (StreamWriter netcheck = new StreamWriter(netcheckFilePath, false, Common.SJIS)) {
                netcheck.WriteLine("id：{0}", id);

                // 証明書チェック
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

                // Upload always runs before download; if the upload throws UriFormatException, the
                // download is skipped and the file keeps only the partial upload section.
                try
                {
                    DoCheck(netcheck, upurl, "POST", id, timeout, putsize, isClient);
                    DoCheck(netcheck, dlurl, "GET", id, timeout, putsize, isClient);
                }
                catch (UriFormatException ex)
                {
                    // The stored proxy address or port does not form a URL.
                    Common.WriteLog(ex, "プロキシ設定の形式が不正です");
                    return false;
                }
            }

            // True means the diagnostic finished, not that any request succeeded; failed attempts
            // are only recorded in the file.
            return true;
        }

        /// <summary>
        /// ネットワーク診断実行
        /// </summary>
        /// <param name="netcheck">ファイルライター</param>
        /// <param name="url">URL</param>
        /// <param name="method">メソッド</param>
        /// <param name="id">IDシリアル</param>
        /// <param name="timeout">タイムアウト（秒）</param>
        /// <param name="size">PUTデータサイズ（KB）</param>
        /// <param name="isClient">クライアント種別</param>
        private static void DoCheck(StreamWriter netcheck, string url, string method, string id, int timeout, int size, bool isClient)
        {
            // Kept outside the loop so the proxy resolved on attempt 1 is reused by attempts 2 and
            // 3.
            IWebProxy proxy = null;

            byte[] buffer = new byte[BUFFER_SIZE];
            int successCount = 0;
            TimeSpan average = TimeSpan.Zero;

            bool isWrite = false;
            // Allocated for both methods but filled only for POST; for example size 512 gives
            // 524288 bytes, each the character '1'.
            byte[] dummy = new byte[size * 1024];
            if (string.Compare(method, "POST", true) == 0)
            {
                isWrite = true;
                for (int i = 0; i < size * 1024; i++)
                {
                    dummy[i] = (byte)'1';
                }
            }

            // The attempts are independent; a failed attempt does not stop the later ones.
            for (int n = 1; n <= TEST_COUNT; n++)
            {
                bool issuccess = false;

                // The millisecond timestamp in the query makes each attempt's URL distinct.
                HttpWebRequest request = WebRequest.Create(url + "?t=" + DateTime.Now.ToString("yyyyMMddHHmmssfff", System.Globalization.DateTimeFormatInfo.InvariantInfo)) as HttpWebRequest;

                // 1回目の時だけプロキシ処理を行う
                if (n == 1)
                {
                    // プロキシ取得
                    proxy = GetProxy(netcheck, request, isWrite, isClient);
                }

                // KeepAlive is off so no attempt reuses the previous attempt's connection.
                request.KeepAlive = false;
                // Seconds to milliseconds, e.g. 30 becomes 30000.
                request.Timeout = timeout * 1000;
                request.Proxy = proxy;
                // エージェント情報設定
                SetUserAgent(request, id);

                if (string.Compare(method, "POST", true) == 0)
                {
                    // The section heading is written only once, before the first attempt's lines.
                    if (n == 1) netcheck.WriteLine("アップロード");
                }
                else
                {
                    if (n == 1) netcheck.WriteLine("ダウンロード");
                }

                netcheck.WriteLine("実行回数：{0}回目", n);

                string result = "";
                int readSize = 0;
                // begin is taken before the body is sent, so an upload's time covers sending the
                // body and reading the whole response.
                DateTime begin = DateTime.Now;

                DateTime end;
                try
                {
                    request.Method = method;
                    // ContentTypeが"application/x-www-form-urlencoded"のままだと
                    // Method="POST"で、ContentLength=0の時、
                    // System.Net.ProtocolViolationException: Method POST の場合、要求のコンテンツ長は 0 以外にしなければなりません
                    // とエラーになる
                    if (string.Compare(method, "POST", true) == 0)
                    {
                        request.ContentType = "text/plain";
                        request.ContentLength = size * 1024;

                        using (Stream writer = request.GetRequestStream())
                        {
                            writer.Write(dummy, 0, dummy.Length);
                            writer.Close();
                        }
                    }

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    using (Stream reader = response.GetResponseStream())
                    {
                        int read = 0;
                        // The response body is drained in 4096-byte reads so the measured time
                        // includes the full download.
                        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            readSize += read;
                        }

                        result = string.Format("OK", (int)response.StatusCode, response.StatusDescription);
                        issuccess = true;
                    }
                }
                catch (WebException ex)
                {
                    // ProtocolError means the server answered with a failing status, so its code
                    // and description are logged as NG; any other failure logs the full exception
                    // text.
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse response = ex.Response as HttpWebResponse;
                        result = string.Format("NG - {0} {1}", (int)response.StatusCode, response.StatusDescription);
                    }
                    else result = ex.ToString();
                }
                catch (ProtocolViolationException ex)
                {
                    // GETメソッドにContent-Typeを指定すると出力される
                    result = ex.ToString();
                }
                catch (IOException ex)
                {
                    // The connection dropped or timed out while a body was written or read.
                    result = ex.ToString();
                }

                // end is also taken for failed attempts, so their times appear in the file even
                // though they are left out of the average.
                end = DateTime.Now;

                netcheck.WriteLine("開始時間：{0}", begin.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                netcheck.WriteLine("終了時間：{0}", end.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                netcheck.WriteLine("結果：{0}", result);
                netcheck.WriteLine();

                if (issuccess)
                {
                    average = average.Add(end - begin);
                    successCount++;
                }
            }

            // Total ticks divided by the number of successes, e.g. successes of 1.2s and 1.8s give
            // 1.5s; with no success the average stays zero and 0.000 is written.
            if (successCount > 0) average = TimeSpan.FromTicks(average.Ticks / successCount);

            netcheck.WriteLine("平均：{0:0.000}秒", average.TotalSeconds);
        }

        /// <summary>
        /// プロキシを取得する
        /// </summary>
        /// <param name="netcheck">ネットワーク診断結果ファイルライター</param>
        /// <param name="request">WebRequest</param>
        /// <param name="isWrite">ファイル書込を行うかどうか</param>
        /// <param name="isClient">クライアント種別</param>
        /// <returns></returns>
        private static IWebProxy GetProxy(StreamWriter netcheck, HttpWebRequest request, bool isWrite, bool isClient)
        {
            string userMode = "";
            string proxyAddress = "";
            string proxyPort = "";
            string proxyauth = "";
            string proxyaccount = "";
            string proxypass = "";

            // Client and server diagnostics read separate sets of proxy values from Common.
            if (isClient)
            {
                userMode = Common.ProxyUserMode;
                proxyAddress = Common.ProxyAddress;
                proxyPort = Common.ProxyPort;
                proxyauth = Common.DocabProxyAuthenticationRequired;
                proxyaccount = Common.DocabProxyAuthenticationAccount;
                proxypass = Common.DocabProxyAuthenticationPassword;
            }
            else
            {
                userMode = Common.ServerProxyUserMode;
                proxyAddress = Common.ServerProxyAddress;
                proxyPort = Common.ServerProxyPort;
                proxyauth = Common.ServerDocabProxyAuthenticationRequired;
                proxyaccount = Common.ServerDocabProxyAuthenticationAccount;
                proxypass = Common.ServerDocabProxyAuthenticationPassword;
            }

            // Any mode other than "2", including empty, keeps the proxy already attached to the
            // new request, which the file labels as IE.
            if (string.IsNullOrEmpty(userMode) || userMode != "2")
            {
                IWebProxy proxy = request.Proxy;

                // isWrite is true only for POST, so these lines appear once, in the upload
                // section; a null proxy and a proxy that bypasses this URI are both logged as
                // none.
                if (proxy == null)
                {
                    if (isWrite)
                    {
                        netcheck.WriteLine("プロキシ設定：なし");
                    }
                } else if (proxy.IsBypassed(request.RequestUri)) {
                    if (isWrite)
                    {
                        netcheck.WriteLine("プロキシ設定：なし");
                    }
                } else {
                    if (isWrite)
                    {
                        netcheck.WriteLine("プロキシ設定：IE");
                        netcheck.WriteLine("プロキシURL：{0}", proxy.GetProxy(request.RequestUri));
                    }
                }

                // Written whether or not isWrite is set, so the download section also gets this
                // blank line.
                netcheck.WriteLine();

                // Credentials are added only when the auth flag is exactly "1" and an account is
                // set; the stored password is decrypted first.
                if (proxy != null &&
                    !string.IsNullOrEmpty(proxyauth) &&
                    proxyauth == "1" &&
                    !string.IsNullOrEmpty(proxyaccount))
                {
                    string proxypassDec = Common.DecryptRijndael(proxypass);
                    proxy.Credentials = new NetworkCredential(proxyaccount, proxypassDec);
                }

                return proxy;
            }
            else
            {
                WebProxy proxy = new WebProxy();
                proxy.Address = new Uri(string.Format("http://{0}:{1}/", proxyAddress, proxyPort));

                if (isWrite)
                {
                    netcheck.WriteLine("プロキシ設定：どこでもキャビネットの設定");
                    netcheck.WriteLine("プロキシURL：{0}", proxy.Address);
                }

                // Same credential rule as above; no null check is needed because the proxy was
                // just created.
                if (!string.IsNullOrEmpty(proxyauth) &&
                    proxyauth == "1" &&
                    !string.IsNullOrEmpty(proxyaccount))
                {
                    string proxypassDec = Common.DecryptRijndael(proxypass);
                    proxy.Credentials = new NetworkCredential(proxyaccount, proxypassDec);
                }


                netcheck.WriteLine();
                return proxy;
            }
        }

        /// <summary>
        /// UserAgentをセットします
        /// </summary>
        /// <param name="request"></param>
        /// <param name="id"></param>
        private static void SetUserAgent(HttpWebRequest request, string id) {
            // The version comes from the file version of the running assembly.
            System.Diagnostics.FileVersionInfo fi = System.Diagnostics.FileVersionInfo.GetVersionInfo(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
            var myver = fi.FileVersion;
            var vers = fi.FileVersion.Split('.');
            if (vers.Length >= 2) {
                myver = vers[0] + "." + vers[1];
            }
            var args = new[]{
                            myver,
                            Environment.OSVersion.Version.Major.ToString(),
                            Environment.OSVersion.Version.Minor.ToString(),
                            id,
                            fi.FileVersion};
            // For example this yields DocabDiag/1.2 (Windows; Windows NT 6.1) SN/ followed by the
            // id, then V/1.2.3.4.
            request.UserAgent = string.Format("DocabDiag/{0} (Windows; Windows NT {1}.{2}) SN/{3} V/{4}", args);
        }
    }
}
