using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DocabLogCollector
{
    public class DatabaseCheck
    {

        /// <summary>
        /// Loaded once by the static constructor and shared by every call; if the copy or load
        /// throws, the type fails to initialise and every later use of this class throws.
        /// </summary>
        private static readonly Assembly sqlite;

        static DatabaseCheck()
        {
            // Both architecture builds are copied over this one name, overwriting any earlier
            // copy, so the loaded path does not depend on the architecture.
            var libFile = Path.Combine(Common.ExeFilePath, "System.Data.SQLite.dll");
            if (Common.x64Arch)
                File.Copy(Path.Combine(Common.ExeFilePath, "System.Data.SQLite_x64.dll"), libFile, true);
            else
                File.Copy(Path.Combine(Common.ExeFilePath, "System.Data.SQLite_x86.dll"), libFile, true);
            sqlite = Assembly.LoadFrom(libFile);
        }
        /// <summary>
        /// Each access looks the type up again from the loaded assembly; the result is only passed
        /// to Activator.CreateInstance.
        /// </summary>
        private static dynamic SQLiteConnection => sqlite.GetType("System.Data.SQLite.SQLiteConnection");
        private static dynamic SQLiteCommand => sqlite.GetType("System.Data.SQLite.SQLiteCommand");

        public static bool Check(bool isClient)
        {
            var dbDir = "";
            // チェック対象テーブル(キャビは多いので対象外)
            string[] tables = null;
            if (isClient)
            {
                dbDir = Common.MakeOutputFolder("データベース簡易診断結果（クライアント）");
                // A null folder stops the check before any database files are gathered.
                if (dbDir == null) return false;
                tables = new string[] { "CLNT_OBJECT", "JOBDATA", "NOTSYNCCABINET", "SEQUENCE", "SVR_OBJECT" };
            }
            else
            {
                dbDir = Common.MakeOutputFolder("データベース簡易診断結果（サーバー）");
                if (dbDir == null) return false;
                tables = new string[] { "CLNT_OBJECT", "SEQUENCE", "SVR_OBJECT", "SYNCCABINET" };
            }
            // Databases are found by listing dbDir afterwards, so only .db files present there
            // after this call are examined.
            LocalFile.CollectDBFilesForCheck(isClient);
            // チェック対象Pragma
            var pragmaNames = new string[] { "integrity_check", "cache_size", "default_cache_size", "synchronous" };
            var accountTables = new string[] { "ACCOUNT" };
            bool ret = true;

            var files = Directory.GetFiles(dbDir, "*.db");
            try
            {
                foreach (var file in files)
                {
                    // Guards against a file vanishing between the listing and this point.
                    if (!File.Exists(file))
                    {
                        Common.WriteLog($"データベースファイル'{file}'が取得できないため、処理をスキップします");
                        continue;
                    }
                    try
                    {
                        // One shared report for all databases, opened in append mode per file so
                        // earlier results are kept.
                        var dbcheckfile = Path.Combine(dbDir, "DBCheck.txt");
                        var connectionString = $"Data Source=\"{file}\"";
                        using (var dbcheck = new StreamWriter(dbcheckfile, true, Common.SJIS))
                        {
                            dbcheck.WriteLine(Path.GetFileName(file) + "の物理ファイル容量：{0}", new FileInfo(file).Length);
                            dbcheck.WriteLine();
                            dynamic conn = Activator.CreateInstance(SQLiteConnection, connectionString);
                            using (conn)
                            {
                                conn.Open();
                                // A name containing "account" in any case, e.g. "Account.db", gets
                                // a full row dump and only the ACCOUNT count; others get the
                                // role's table list.
                                if (file.ToLower().Contains("account"))
                                {
                                    dbcheck.WriteLine("--------どこキャビアカウント情報--------");
                                    ret &= ReadTable(dbcheck, conn, "SELECT * FROM account");
                                    dbcheck.WriteLine("----------------------------------------");
                                }
                                foreach (var param in pragmaNames)
                                {
                                    // The &= keeps ret false once any query fails while still
                                    // running the remaining queries.
                                    ret &= ReadTable(dbcheck, conn, $"PRAGMA {param}");
                                }
                                ret &= ReadTable(dbcheck, conn, "SELECT * FROM sqlite_master ORDER BY type");
                                string[] checks;
                                if (file.ToLower().Contains("account"))
                                {
                                    checks = accountTables;
                                }
                                else
                                {
                                    checks = tables;
                                }
                                foreach (var table in checks)
                                {
                                    // Table names come only from the fixed arrays above, not from
                                    // the database.
                                    ret &= ReadScalar(dbcheck, conn, $"SELECT count(*) FROM {table}", table);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure opening the connection or report skips the rest of this file
                        // but the loop continues with the next one.
                        Common.WriteLog(ex);
                        ret = false;
                    }
                }
            }
            finally
            {
                // The wider "*.db*" pattern also removes side files such as "x.db-journal", and
                // runs even after an exception; the .txt report is not matched.
                foreach (var tempfile in Directory.GetFiles(dbDir, "*.db*"))
                {
                    File.Delete(tempfile);
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes the SQL, then each row as "name: value" lines followed by a blank line, then a
        /// 40-dash separator. On error the partial output stays, the separator is skipped and false
        /// is returned.
        /// </summary>
        private static bool ReadTable(StreamWriter dbcheck, dynamic conn, string sql)
        {
            try
            {
                dbcheck.WriteLine(sql);
                dbcheck.WriteLine();

                dynamic cmd = Activator.CreateInstance(SQLiteCommand, sql, conn);
                using (cmd)
                {
                    dynamic rdr = cmd.ExecuteReader();
                    using (rdr)
                    {
                        while (rdr.Read())
                        {
                            for (int i = 0; i < rdr.FieldCount; i++)
                            {
                                dbcheck.WriteLine("{0}: {1}", rdr.GetName(i), rdr.GetValue(i));
                            }
                            dbcheck.WriteLine();
                        }
                    }
                }
                dbcheck.WriteLine(new string('-', 40));
                return true;
            }
            catch (Exception e)
            {
                Common.WriteLog(e, "SQL'{0}'の診断中に例外が発生しました", sql);
                return false;
            }
        }

        /// <summary>
        /// Same layout as ReadTable but for a single value, e.g. "SEQUENCE: 12" for a count query
        /// labelled SEQUENCE.
        /// </summary>
        private static bool ReadScalar(StreamWriter dbcheck, dynamic conn, string sql, string label)
        {
            try
            {
                dbcheck.WriteLine(sql);
                dbcheck.WriteLine();

                dynamic cmd = Activator.CreateInstance(SQLiteCommand, sql, conn);
                using (cmd)
                {
                    // ExecuteScalar yields the first column of the first row, which for count(*)
                    // is the row count.
                    var result = cmd.ExecuteScalar();
                    dbcheck.WriteLine("{0}: {1}", label, result);
                    dbcheck.WriteLine();
                }
                dbcheck.WriteLine(new string('-', 40));
                return true;
            }
            catch (Exception e)
            {
                Common.WriteLog(e, "SQL'{0}'の診断中に例外が発生しました", sql);
                return false;
            }
        }
    }
}
