/*
 * Runs msinfo32 with /report into a 'システム情報' folder inside the work folder, then waits for it to
 * finish. It returns true only when the process exits with 0 and the report file exists. Every
 * other outcome, including an exception while starting it, is logged and returns false.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DocabLogCollector
{
    /// <summary>
    /// 外部コマンド実行クラス
    /// </summary>
    public static class CommandLine
    {
        /// <summary>
        /// システム情報（msinfo32）取得
        /// </summary>
        /// <returns>true:成功 false:失敗</returns>
        public static bool MsInfo32()
        {
            string outdir = Common.MakeOutputFolder("システム情報");
            // Null means the work folder or this subfolder could not be made, and MakeOutputFolder
            // has already logged why.
            if (outdir == null)
                return false;

            string reportFile = Path.Combine(outdir, "msinfo32.txt");
            try
            {
                // The report path is quoted so that a work folder path containing spaces reaches
                // msinfo32 as one argument.
                var info = new ProcessStartInfo("msinfo32", string.Format("/report \"{0}\"", reportFile))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(info))
                {
                    // Blocks until msinfo32 exits, with no time limit.
                    process.WaitForExit();
                    if (process.ExitCode == 0 && File.Exists(reportFile))
                        return true;

                    Common.WriteLog("msinfo32が失敗しました（終了コード：{0}）", process.ExitCode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog(ex, "msinfo32の実行中に例外が発生しました");
                return false;
            }
        }
    }
}
