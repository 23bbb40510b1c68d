/*
 * Holds the state that one collection run shares: a temp work folder and its log file, the client
 * and server install folders read from the registry, and proxy fields that other steps fill and
 * read. Initialize must run first, because WriteLog and MakeOutputFolder depend on what it sets.
 * It resets the state, reads the install paths and creates the work folder. At the end
 * CreateZipFile zips the work folder, CopyLogFile puts the log next to the zip, and
 * RemoveWorkFolder deletes the folder. It also reads appSettings with typed defaults and decrypts
 * stored proxy passwords.
 */
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace DocabLogCollector
{
    /// <summary>
    /// 共通処理クラス（作業フォルダ、ログ、設定値、プロキシ設定）
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Native and Wow6432Node registry paths for each application; Initialize chooses among
        /// them by OS bitness.
        /// </summary>
        private const string ClientKey = "SOFTWARE\\IXLARIO CORPORATION\\DocodemoCabinetClient";
        private const string ClientKey32 = "SOFTWARE\\Wow6432Node\\IXLARIO CORPORATION\\DocodemoCabinetClient";
        private const string ServerKey = "SOFTWARE\\IXLARIO CORPORATION\\DocodemoCabinetServer";
        private const string ServerKey32 = "SOFTWARE\\Wow6432Node\\IXLARIO CORPORATION\\DocodemoCabinetServer";

        /// <summary>プロキシパスワード復号の鍵と初期化ベクトル</summary>
        private static readonly byte[] RijndaelKey = { 0xA2, 0x74, 0xE4, 0xCB, 0x4E, 0x00, 0x45, 0x9B, 0x29, 0x87, 0x0A, 0x2A, 0x26, 0x79, 0x8D, 0xB7, 0x07, 0x1A, 0xFE, 0xC8, 0x47, 0x45, 0x61, 0x96, 0x26, 0x10, 0x65, 0xC2, 0x12, 0xD0, 0xF0, 0x7A };
        /// <summary>
        /// Used with the key above in DecryptRijndael; its 16 bytes match Rijndael's default
        /// 128-bit block.
        /// </summary>
        private static readonly byte[] RijndaelIV = { 0xDD, 0x0B, 0xDD, 0x11, 0x97, 0x49, 0x7B, 0xBD, 0x25, 0x56, 0xD4, 0x40, 0xD2, 0xAC, 0x1E, 0x37 };

        /// <summary>最後に作成したZIPファイル</summary>
        private static string zipFilePath;

        // RegistryItemが設定し、NetworkCheckが読むプロキシ設定（クライアント）
        public static string ProxyUserMode;
        public static string ProxyAddress;
        public static string ProxyPort;
        public static string DocabProxyAuthenticationRequired;
        public static string DocabProxyAuthenticationAccount;
        public static string DocabProxyAuthenticationPassword;

        // プロキシ設定（サーバー）
        public static string ServerProxyUserMode;
        /// <summary>
        /// Server counterparts of the client proxy fields; Initialize clears both sets to null.
        /// </summary>
        public static string ServerProxyAddress;
        public static string ServerProxyPort;
        public static string ServerDocabProxyAuthenticationRequired;
        public static string ServerDocabProxyAuthenticationAccount;
        public static string ServerDocabProxyAuthenticationPassword;

        /// <summary>作業フォルダ。取得できなければnull</summary>
        public static string OutputPath { get; private set; }

        /// <summary>ツールのログファイル。取得できなければnull</summary>
        public static string LogFilePath { get; private set; }

        /// <summary>インストールフォルダ（クライアント）。未インストールなら空文字</summary>
        public static string DocabInstallPath { get; private set; }

        /// <summary>インストールフォルダ（サーバー）。未インストールなら空文字</summary>
        public static string DocabServerInstallPath { get; private set; }

        /// <summary>各アプリケーションのフォルダとインストールログが置かれるフォルダ</summary>
        public static string InstallLogPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName);

        public static string ExeFilePath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Reports whether the OS, not the current process, is 64-bit; Initialize uses it to pick
        /// the Wow6432Node keys.
        /// </summary>
        public static bool x64Arch => Environment.Is64BitOperatingSystem;

        public static Version OSVersion => Environment.OSVersion.Version;

        /// <summary>
        /// Looked up again on each access; the tests read zip entries back with this encoding.
        /// </summary>
        public static Encoding SJIS => Encoding.GetEncoding("Shift_JIS");

        /// <summary>
        /// 実行前の初期化
        /// </summary>
        public static void Initialize()
        {
            // Clears every shared field so that a repeated run in the same process starts with
            // nothing left from the previous run.
            ProxyUserMode = ProxyAddress = ProxyPort = null;
            DocabProxyAuthenticationRequired = DocabProxyAuthenticationAccount = DocabProxyAuthenticationPassword = null;
            ServerProxyUserMode = ServerProxyAddress = ServerProxyPort = null;
            ServerDocabProxyAuthenticationRequired = ServerDocabProxyAuthenticationAccount = ServerDocabProxyAuthenticationPassword = null;
            zipFilePath = null;

            // On a 64-bit OS only the Wow6432Node client key is read; the native client key is not
            // tried there.
            DocabInstallPath = ReadInstallPath(x64Arch ? ClientKey32 : ClientKey);
            // On a 64-bit OS the server path comes from the native key if that key exists, and
            // otherwise from the Wow6432Node key.
            DocabServerInstallPath = x64Arch ? ReadInstallPath(ServerKey, ServerKey32) : ReadInstallPath(ServerKey);

            try
            {
                // A GUID in N format (32 hex digits, no hyphens) gives each run its own folder
                // under the temp folder.
                var workFolder = Path.Combine(Path.GetTempPath(), Properties.Resources.AppName + "_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(workFolder);
                OutputPath = workFolder;
                LogFilePath = Path.Combine(workFolder, Properties.Resources.AppName + ".log");
            }
            catch (Exception)
            {
                // With both values null, WriteLog writes nothing and MakeOutputFolder returns
                // null, so the steps report failure instead of throwing.
                OutputPath = null;
                LogFilePath = null;
            }
        }

        /// <summary>
        /// 最初に見つかったキーの値InstallPathを返す
        /// </summary>
        private static string ReadInstallPath(params string[] keyNames)
        {
            foreach (var keyName in keyNames)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    // The first key that exists ends the search; if it has no string InstallPath,
                    // the result is an empty string and later keys are not tried.
                    if (key != null)
                        return key.GetValue("InstallPath") as string ?? "";
                }
            }
            return "";
        }

        /// <summary>
        /// Appends one line in UTF-8, stamped with local time to the millisecond; it does nothing
        /// if Initialize has not set LogFilePath or failed to.
        /// </summary>
        public static void WriteLog(string format, params object[] args)
        {
            if (LogFilePath == null)
                return;

            // With no args the text is written as given, so braces in a plain message are not
            // parsed; with args, WriteLog("{0} 開始", "X") writes "X 開始".
            var message = args.Length == 0 ? format : string.Format(format, args);
            try
            {
                // Only IOException is swallowed, which includes DirectoryNotFoundException once
                // the work folder is gone; other exceptions reach the caller.
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ") + message + Environment.NewLine, Encoding.UTF8);
            }
            catch (IOException)
            {
                // ログが書けなくても収集は続ける
            }
        }

        public static void WriteLog(Exception ex)
        {
            // Writes ex.ToString(), which holds the type, message and stack trace.
            WriteLog("{0}", ex);
        }

        public static void WriteLog(Exception ex, string format, params object[] args)
        {
            // Unlike the plain overload, format always goes through string.Format; the formatted
            // text is followed by a line break and then the exception.
            WriteLog("{0}{1}{2}", string.Format(format, args), Environment.NewLine, ex);
        }

        public static void WriteStartLog(string name)
        {
            WriteLog("{0} 開始", name);
        }

        public static void WriteEndLog(string name, bool result)
        {
            WriteLog("{0} 終了（{1}）", name, result ? "成功" : "失敗");
        }

        /// <summary>
        /// 立っているビットの数
        /// </summary>
        public static int BitCount(int value)
        {
            int count = 0;
            // Each pass clears the lowest set bit: 11 (1011) becomes 1010, then 1000, then 0,
            // giving 3. A negative value counts its sign bit too, so -1 gives 32.
            for (; value != 0; value &= value - 1)
                count++;
            return count;
        }

        /// <summary>
        /// 作業フォルダ内に指定の名前のフォルダを作成する（既にあればそのまま使う）
        /// </summary>
        /// <returns>フォルダのパス 失敗ならnull</returns>
        public static string MakeOutputFolder(string name)
        {
            try
            {
                // If Initialize failed, OutputPath is null, so Path.Combine throws
                // ArgumentNullException and the catch returns null.
                var path = Path.Combine(OutputPath, name);
                Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception ex)
            {
                WriteLog(ex, "出力フォルダ'{0}'の作成に失敗しました", name);
                return null;
            }
        }

        /// <summary>
        /// フォルダの存在確認。なければログに残す
        /// </summary>
        public static bool FolderAvalable(string path, string label)
        {
            // A null or empty path is also logged as missing, with the label placed before the
            // quoted path.
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                return true;

            WriteLog("{0}'{1}'が見つかりません", label, path);
            return false;
        }

        /// <summary>
        /// 作業フォルダをZIPファイルにまとめる
        /// </summary>
        /// <returns>ZIPファイルのパス</returns>
        public static string CreateZipFile(string outputdir)
        {
            // The name holds the app name, the machine name and local time to the second; a second
            // run into the same folder within that second gets the same name, and
            // CreateFromDirectory then throws because the file exists.
            var name = string.Format("{0}_{1}_{2:yyyyMMddHHmmss}.zip", Properties.Resources.AppName, Environment.MachineName, DateTime.Now);
            zipFilePath = Path.Combine(outputdir, name);
            // Zips the log as it stands at this moment along with everything else; exceptions go
            // to the caller. The path stored in zipFilePath above is what CopyLogFile relies on.
            ZipFile.CreateFromDirectory(OutputPath, zipFilePath);
            return zipFilePath;
        }

        /// <summary>
        /// ログファイルをZIPファイルの横にコピーする
        /// </summary>
        public static void CopyLogFile()
        {
            // Must follow CreateZipFile: X.zip gets X.log beside it, overwritten if it exists, and
            // this copy also holds entries written after zipping.
            File.Copy(LogFilePath, Path.ChangeExtension(zipFilePath, ".log"), true);
        }

        public static void RemoveWorkFolder()
        {
            // Deletes the log file along with everything else; WriteLog calls after this fail with
            // DirectoryNotFoundException and are dropped.
            Directory.Delete(OutputPath, true);
        }

        public static string AppSetting(string key)
        {
            // Null when the key is absent from appSettings.
            return ConfigurationManager.AppSettings[key];
        }

        /// <returns>設定値 未設定か変換できなければdefaultValue</returns>
        public static T AppSetting<T>(string key, T defaultValue)
        {
            var value = AppSetting(key);
            if (value == null)
                return defaultValue;

            try
            {
                // The invariant culture keeps parsing independent of the user's locale: "10" as
                // int gives 10, while "many" (FormatException) or a value beyond int's range
                // (OverflowException) gives defaultValue.
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Base64文字列をRijndaelで復号する
        /// </summary>
        public static string DecryptRijndael(string text)
        {
            // Null and empty strings come back unchanged.
            if (string.IsNullOrEmpty(text))
                return text;

            // Text that is not valid Base64 throws FormatException to the caller.
            var data = Convert.FromBase64String(text);
            using (var rijndael = new RijndaelManaged { Key = RijndaelKey, IV = RijndaelIV })
            using (var decryptor = rijndael.CreateDecryptor())
            {
                // RijndaelManaged defaults to CBC with PKCS7 padding, and the 32-byte key sets a
                // 256-bit key size; TransformFinalBlock removes the padding before the bytes are
                // read as UTF-8.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
