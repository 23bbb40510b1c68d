/*
 * Copies product logs, install and update logs, database files and config files into output
 * folders made by Common.MakeOutputFolder, choosing client or server source paths from the
 * isClient flag. The public methods check a source folder with Common.FolderAvalable and create
 * the output folder. They then hand each file to CollectFile, or a whole folder to CollectFiles,
 * which calls CollectFile for each top-level file. Problems are written with Common.WriteLog and,
 * in all but CollectDBFilesForCheck, folded into a true/false result, so one failed file marks the
 * run as failed without stopping the rest.
 */
using System;
using System.IO;

namespace DocabLogCollector
{
    /// <summary>
    /// ローカルファイル収集クラス
    /// </summary>
    public class LocalFile
    {
        /// <summary>
        /// DocomodeCabinetログ収集
        /// </summary>
        /// <returns>true:成功 false:失敗</returns>
        public static bool CollectDocabLogs(bool isClient)
        {
            string sourceDir = "";
            string outdir = "";
            // Client logs sit under a folder named after this application's ProductName, and
            // server logs sit under the fixed DocodemoCabinetServer folder, both beneath
            // InstallLogPath.
            if (isClient)
            {
                sourceDir = Path.Combine(Common.InstallLogPath, System.Windows.Forms.Application.ProductName, "log");
                if (!Common.FolderAvalable(sourceDir, "どこでもキャビネットインストールフォルダ（クライアント）"))
                    return false;

                outdir = Common.MakeOutputFolder("どこでもキャビネットログ（クライアント）");
            }
            else
            {
                sourceDir = Path.Combine(Common.InstallLogPath, "DocodemoCabinetServer", "log");
                if (!Common.FolderAvalable(sourceDir, "どこでもキャビネットインストールフォルダ（サーバー）"))
                    return false;

                outdir = Common.MakeOutputFolder("どこでもキャビネットログ（サーバー）");
            }

            // MakeOutputFolder signals failure with null, and this one check covers both branches.
            if (outdir == null)
                return false;
 
            // Copies only the top-level files of the log folder, and subfolders are not walked.
            return CollectFiles(sourceDir, outdir);
        }

        /// <summary>
        /// インストール・アップデートログ収集
        /// </summary>
        /// <returns>true:成功 false:失敗</returns>
        public static bool CollectInstallLogs()
        {
            // Starts true, so a folder with no files reports success.
            bool ret = true;
            string outDirectory = "";
            string filePattern = "*";

            // Install and update logs are read from the common application data folder, under a
            // subfolder named by CompanyName.
            string installInfoFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), System.Windows.Forms.Application.CompanyName);
            if (!Common.FolderAvalable(installInfoFolderPath, "ApplicationData"))
                return false;

            string[] loglist = Directory.GetFiles(installInfoFolderPath, filePattern);
            foreach (string logfile in loglist)
            {
                // The output folder is made lazily on the first file, so no empty folder is
                // created when there is nothing to copy.
                if (string.IsNullOrEmpty(outDirectory))
                {
                    outDirectory = Common.MakeOutputFolder("インストール、アップデートログ");
                    if (outDirectory == null)
                        return false;
                }
                // The &= operator does not short-circuit, so every file is still copied after a
                // failure while the result stays false.
                ret &= CollectFile(logfile, outDirectory);
            }

            return ret;
        }

        /// <summary>
        /// データベースファイル内容収集
        /// </summary>
        /// <returns>true:成功 false:失敗</returns>
        public static bool CollectDBFiles(bool isClient)
        {
            bool ret = true;
            string[] dbFiles = null;
            string outdir = "";
            string dbDir = "";
            if (!Common.FolderAvalable(Common.InstallLogPath, "どこでもキャビネットインストールフォルダ"))
                return false;

            // Directory.GetFiles throws when the database folder is missing or unreadable, and
            // that is logged and reported as false before any output folder is made.
            try
            {
                if (isClient)
                {
                    dbDir = Path.Combine(Common.InstallLogPath, System.Windows.Forms.Application.ProductName);
                    // The pattern matches names such as data.db as well as data.db-journal or
                    // data.db.bak.
                    dbFiles = Directory.GetFiles(dbDir, "*.db*");
                    outdir = Common.MakeOutputFolder("データベース（クライアント）");

                }
                else
                {
                    dbDir = Path.Combine(Common.InstallLogPath, "DocodemoCabinetServer");
                    dbFiles = Directory.GetFiles(dbDir, "*.db*");
                    outdir = Common.MakeOutputFolder("データベース（サーバー）");

                }
            }
            catch (Exception)
            {
                Common.WriteLog("フォルダ'{0}'内のファイル収集に失敗しました", dbDir);
                return false;
            }

            if (outdir == null)
                return false;

            // With no matching files the loop is skipped and the result is true.
            foreach (string dbFile in dbFiles)
            {
                ret &= CollectFile(dbFile, outdir);
            }

            return ret;
        }

        /// <summary>
        /// Same flow as CollectDBFiles but into a separate output folder and with no result, so
        /// failures are only written to the log by the helpers.
        /// </summary>
        public static void CollectDBFilesForCheck(bool isClient)
        {
            string[] dbFiles = null;
            string outdir = "";
            string dbDir = "";

            if (!Common.FolderAvalable(Common.InstallLogPath, "どこでもキャビネットインストールフォルダ"))
                return;

            try
            {
                if (isClient)
                {
                    dbDir = Path.Combine(Common.InstallLogPath, System.Windows.Forms.Application.ProductName);
                    dbFiles = Directory.GetFiles(dbDir, "*.db*");
                    outdir = Common.MakeOutputFolder("データベース簡易診断結果（クライアント）");

                }
                else
                {
                    dbDir = Path.Combine(Common.InstallLogPath, "DocodemoCabinetServer");
                    dbFiles = Directory.GetFiles(dbDir, "*.db*");
                    outdir = Common.MakeOutputFolder("データベース簡易診断結果（サーバー）");

                }

            }
            catch (Exception)
            {
                Common.WriteLog("フォルダ'{0}'内のファイル取得に失敗しました", dbDir);
                return;
            }

            if (outdir == null)
                return;

            foreach (string dbFile in dbFiles)
            {
                CollectFile(dbFile, outdir);
            }
            return;
        }

        /// <summary>
        /// コンフィグファイル収集
        /// </summary>
        /// <returns>true:成功 false:失敗</returns>
        public static bool CollectConfigFiles(bool isClient)
        {
            string outdir = "";
            bool ret = true;
            string sourceFolder = "";
            string[] files = null;

            // 設置ログ
            if (isClient)
            {
                // The output folder is created before the install folder is checked, so the
                // install info XML is copied even when the check below then returns false.
                outdir = Common.MakeOutputFolder("コンフィグファイル（クライアント）");
                if (outdir == null)
                    return false;

                string logfile = Path.Combine(Common.InstallLogPath, System.Windows.Forms.Application.ProductName, "InstallInfo.DocabClient.xml");
                ret &= CollectFile(logfile, outdir);


                if (!Common.FolderAvalable(Common.DocabInstallPath, "どこでもキャビネットインストールフォルダ（クライアント）"))
                    return false;

                sourceFolder = Common.DocabInstallPath;
                files = new string[] { "DocodemoCabinet.exe.config" };
            }
            else
            {
                outdir = Common.MakeOutputFolder("コンフィグファイル（サーバー）");
                if (outdir == null)
                    return false;

                string logfile = Path.Combine(Common.InstallLogPath, "DocodemoCabinetServer", "InstallInfo.DocabServer.xml");
                ret &= CollectFile(logfile, outdir);


                if (!Common.FolderAvalable(Common.DocabServerInstallPath, "どこでもキャビネットインストールフォルダ（サーバー）"))
                    return false;

                sourceFolder = Common.DocabServerInstallPath;
                files = new string[] { "DocodemoCabinetServer.exe.config" };
            }


            // プログラムファイル内のconfigファイル
            foreach (string filename in files)
            {
                string sourcelog = Path.Combine(sourceFolder, filename);
                ret &= CollectFile(sourcelog, outdir);
            }

            return ret;
        }

        /// <summary>
        /// 指定のファイルをoutdirにコピーする。
        /// </summary>
        /// <param name="sourcefile">コピー元ファイル</param>
        /// <param name="outdir">コピー先フォルダ</param>
        /// <returns></returns>
        private static bool CollectFile(string sourcefile, string outdir)
        {
            // A missing file is logged and counted as a failure instead of throwing.
            if (!File.Exists(sourcefile))
            {
                Common.WriteLog("ファイル'{0}'が見つかりません", sourcefile);
                return false;
            }

            // Only the file name is kept, so the copy lands flat in outdir. File.Copy without
            // overwrite throws if that name already exists there, which is caught below and
            // returns false.
            string outputfile = Path.Combine(outdir, Path.GetFileName(sourcefile));
            try
            {
                File.Copy(sourcefile, outputfile);
                return true;
            }
            catch (Exception ex)
            {
                Common.WriteLog(ex, "ファイル'{0}'のコピー中に例外が発生しました", sourcefile);
                return false;
            }
        }

        /// <summary>
        /// 指定のソースフォルダ内のファイルをoutdirにコピーする。フォルダ階層はコピーしない。
        /// </summary>
        /// <param name="sourcedir">コピー元フォルダ</param>
        /// <param name="outdir">コピー先フォルダ</param>
        /// <returns></returns>
        private static bool CollectFiles(string sourcedir, string outdir)
        {
            // Checked up front so a missing folder is logged rather than thrown from
            // Directory.GetFiles.
            if (!Directory.Exists(sourcedir))
            {
                Common.WriteLog("フォルダ'{0}'が見つかりません", sourcedir);
                return false;
            }

            bool ret = true;
            // Without a search pattern GetFiles returns every file directly in sourcedir, and an
            // empty folder gives true.
            foreach (string sourcelog in Directory.GetFiles(sourcedir))
                ret &= CollectFile(sourcelog, outdir);

            return ret;
        }
    }
}
