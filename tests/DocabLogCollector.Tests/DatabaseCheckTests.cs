using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

public class DatabaseCheckTests : InstalledTest
{
    [Fact]
    public void CheckReportsEachDatabaseAndLeavesNoCopies()
    {
        var zip = Machine.Collect(form, "cbxDbCheck");

        var client = Machine.ReadEntry(zip, "データベース簡易診断結果（クライアント）/DBCheck.txt");
        Assert.Matches(@"docab\.dbの物理ファイル容量：\d+", client);
        // Replace turns the expected \n into the platform line break that the report uses.
        Assert.Contains("--------どこキャビアカウント情報--------\nSELECT * FROM account\n\nNAME: yamada\nMAIL: yamada@example.jp".Replace("\n", Environment.NewLine), client);
        foreach (var pragma in new[] { "integrity_check", "cache_size", "default_cache_size", "synchronous" })
            Assert.Contains("PRAGMA " + pragma, client);
        Assert.Contains("integrity_check: ok", client);
        Assert.Contains("SELECT * FROM sqlite_master ORDER BY type", client);
        // Install inserts two rows into CLNT_OBJECT and one into ACCOUNT.
        Assert.Contains("CLNT_OBJECT: 2", client);
        Assert.Contains("ACCOUNT: 1", client);
        Assert.Contains("SYNCCABINET: 0", Machine.ReadEntry(zip, "データベース簡易診断結果（サーバー）/DBCheck.txt"));
        using (var archive = ZipFile.OpenRead(zip))
            Assert.DoesNotContain(archive.Entries, e => e.Name.Contains(".db"));
        var log = File.ReadAllText(Path.ChangeExtension(zip, ".log"));
        Assert.Contains("データベース簡易診断（クライアント） 終了（成功）", log);
        Assert.Contains("データベース簡易診断（サーバー） 終了（成功）", log);
    }

    [Fact]
    public void MissingTableFailsTheCheckButTheOtherChecksRun()
    {
        // Dropped with sqlite3 before the run, so the count query for SEQUENCE throws.
        Machine.Sqlite(Path.Combine(Machine.ServerData, "server.db"), "DROP TABLE SEQUENCE;");
        var zip = Machine.Collect(form, "cbxDbCheck");

        var server = Machine.ReadEntry(zip, "データベース簡易診断結果（サーバー）/DBCheck.txt");
        Assert.Contains("SVR_OBJECT: 0", server);
        Assert.Contains("SYNCCABINET: 0", server);
        // The failing table gets no count line, yet SVR_OBJECT and SYNCCABINET still do.
        Assert.DoesNotContain("SEQUENCE: ", server);
        var log = File.ReadAllText(Path.ChangeExtension(zip, ".log"));
        Assert.Contains("SQL'SELECT count(*) FROM SEQUENCE'の診断中に例外が発生しました", log);
        Assert.Contains("データベース簡易診断（サーバー） 終了（失敗）", log);
        Assert.Contains("データベース簡易診断（クライアント） 終了（成功）", log);
    }
}
