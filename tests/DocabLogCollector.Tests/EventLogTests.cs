/*
 * Checks that the event log step copies the Application and System log files from
 * Machine.EventLogs into イベントログ in the zip. It also checks that a missing Application log is
 * logged and fails the step while System is still exported.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

public class EventLogTests : InstalledTest
{
    [Fact]
    public void BothLogsAreExported()
    {
        var zip = Machine.Collect(form, "cbxEventLog");
        Assert.Equal("ElfFile application", Machine.ReadEntry(zip, "イベントログ/Application.evtx"));
        Assert.Equal("ElfFile system", Machine.ReadEntry(zip, "イベントログ/System.evtx"));
        Assert.Contains("イベントログ 終了（成功）", File.ReadAllText(Path.ChangeExtension(zip, ".log")));
    }

    [Fact]
    public void MissingLogIsLoggedAndTheOtherStillExported()
    {
        File.Delete(Path.Combine(Machine.EventLogs, "Application.evtx"));
        var zip = Machine.Collect(form, "cbxEventLog");
        using (var archive = ZipFile.OpenRead(zip))
            Assert.Equal(new[] { "System.evtx" }, archive.Entries.Where(e => e.FullName.StartsWith("イベントログ/")).Select(e => e.Name));
        var log = File.ReadAllText(Path.ChangeExtension(zip, ".log"));
        Assert.Contains("イベントログ'Application'のエクスポートが失敗しました", log);
        Assert.Contains("イベントログ 終了（失敗）", log);
    }
}
