/*
 * Exports the local Application and System event logs as backup files into a freshly made output
 * folder, using the Win32 OpenEventLog, BackupEventLog and CloseEventLog calls. Each log is
 * opened, backed up and closed in turn, and a failure on one log is logged and turns the result
 * false but does not stop the other.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DocabLogCollector
{
    /// <summary>
    /// イベントログ収集クラス
    /// </summary>
    public class EventLogFile
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool BackupEventLog(IntPtr hEventLog, string backupFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr OpenEventLog(string lpUNCServerName, string lpSourceName);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CloseEventLog(IntPtr hEventLog);

        /// <summary>
        /// イベントログ内容取得
        /// </summary>
        /// <returns>true:成功 false:失敗</returns>
        public static bool Export()
        {
            string outdir = Common.MakeOutputFolder("イベントログ");
            if (outdir == null)
                return false;

            string[] logs = { "Application", "System" };
            bool ret = true;

            foreach (string log in logs)
            {
                // Windows Vista以降の場合
                string extension = ".evtx";

                // WindowsXP以前の場合
                if (Common.OSVersion.Major < 6)
                    extension = ".evt";

                string backupFile = Path.Combine(outdir, log + extension);

                // バックアップファイルが既に存在するなら削除する
                if (File.Exists(backupFile))
                    File.Delete(backupFile);

                IntPtr eventHandle = IntPtr.Zero;

                try
                {
                    // A null server name opens the log on the local machine.
                    eventHandle = OpenEventLog(null, log);

                    // アプリケーションログのバックアップ
                    if (!BackupEventLog(eventHandle, backupFile))
                    {
                        Common.WriteLog("イベントログ'{0}'のエクスポートが失敗しました", log);
                        ret = false;
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog(ex, "イベントログ'{0}'のエクスポートで例外が発生しました", log);
                    ret = false;
                    continue;
                }
                finally
                {
                    // The handle starts as zero, so only a handle that was actually opened is
                    // closed, and this also runs on the continue paths.
                    if (eventHandle != IntPtr.Zero)
                        CloseEventLog(eventHandle);
                }
            }

            return ret;
        }
    }
}
