/*
 * Tests the collection steps against a prepared machine, checking each step's return value, the
 * text it writes under Common.OutputPath and what it logs. xUnit builds a new instance for every
 * test, so the constructor installs the machine and starts a run each time, and Dispose removes
 * the output folder and uninstalls afterwards. Each test first alters the registry, a folder, a
 * file or PATH to force one branch.
 */
using DocabLogCollector;
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

/// <summary>The rules and error paths of the collection steps, each run as btnStart_Click runs it.</summary>
public class StepTests : IDisposable
{
    public StepTests()
    {
        Machine.Install();
        Machine.StartRun();
    }

    public void Dispose()
    {
        Directory.Delete(Common.OutputPath, true);
        Machine.Uninstall();
    }

    [Fact]
    public void ServerSettingsFallBackToThe32BitKeyAndTheFirstProxyValueWins()
    {
        Assert.True(Common.x64Arch);
        // Removing the 64-bit server key makes the export read the Wow6432Node view instead.
        Registry.LocalMachine.DeleteSubKeyTree(Machine.ServerKey);
        var key32 = @"SOFTWARE\Wow6432Node\IXLARIO CORPORATION\DocodemoCabinetServer";
        using (var key = Registry.LocalMachine.CreateSubKey(key32))
        {
            key.SetValue("ProxyUserMode", 2, RegistryValueKind.DWord);
            key.SetValue("ProxyAddress", "proxy.example");
            // The first string holds a quote, to check how quotes are escaped in the export.
            key.SetValue("Servers", new[] { "a\"b", "c" }, RegistryValueKind.MultiString);
            key.SetValue("Key", new byte[] { 0x0a, 0xff }, RegistryValueKind.Binary);
            key.SetValue("ProxyAuthenticationPassword", Machine.StoredPassword);
        }
        // Preset so the test can show that the export leaves an already set address unchanged.
        Common.ServerProxyAddress = "set.before";

        Assert.True(RegistryItem.ExportDocabSettings(false));

        var text = File.ReadAllText(Path.Combine(Common.OutputPath, "どこでもキャビネット全体設定（サーバー）", "DocabCommonSetting.txt"), Common.SJIS);
        Assert.StartsWith($@"[HKEY_LOCAL_MACHINE\{key32}]", text);
        Assert.Contains("Key (Binary) = 0a,ff", text);
        // Each string is quoted, an embedded quote gets a backslash, and the items are joined by
        // commas.
        Assert.Contains("Servers (MultiString) = \"a\\\"b\",\"c\"", text);
        // The password is masked in the file, yet the real value still reaches Common, as the next
        // asserts show.
        Assert.Contains("ProxyAuthenticationPassword (String) = ********", text);
        Assert.DoesNotContain(Machine.StoredPassword, text);
        Assert.Equal(Machine.StoredPassword, Common.ServerDocabProxyAuthenticationPassword);
        Assert.Equal("2", Common.ServerProxyUserMode);
        Assert.Equal("set.before", Common.ServerProxyAddress);
        // Only the server fields are filled; the client ProxyUserMode stays null.
        Assert.Null(Common.ProxyUserMode);

        // With neither key present the export fails, and the log names the 32-bit path.
        Registry.LocalMachine.DeleteSubKeyTree(key32);
        Assert.False(RegistryItem.ExportDocabSettings(false));
        Assert.Contains($@"'HKEY_LOCAL_MACHINE\{key32}'が見つかりません", Machine.ReadLog());
    }

    [Fact]
    public void InstallLogsFailWhenTheirOutputFolderCannotBeMade()
    {
        // A plain file with the folder's name stops the folder from being created.
        File.WriteAllText(Path.Combine(Common.OutputPath, "インストール、アップデートログ"), "");
        Assert.False(LocalFile.CollectInstallLogs());
        Assert.Contains("出力フォルダ'インストール、アップデートログ'の作成に失敗しました", Machine.ReadLog());
    }

    [Fact]
    public void ProgramsFailWithoutTheUninstallKeyOfEitherView()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\Microsoft");
        Assert.False(RegistryItem.ExportPrograms());
        Assert.False(File.Exists(Path.Combine(Common.OutputPath, "インストールされているプログラム", "InstalledProgram.txt")));
    }

    [Fact]
    public void ConfigFilesKeepTheInstallInfoWhenTheProgramFolderIsMissing()
    {
        Directory.Delete(Machine.ClientProgram, true);
        // The step reports failure, yet InstallInfo.DocabClient.xml is still written.
        Assert.False(LocalFile.CollectConfigFiles(true));
        Assert.True(File.Exists(Path.Combine(Common.OutputPath, "コンフィグファイル（クライアント）", "InstallInfo.DocabClient.xml")));
        Assert.Contains($"'{Machine.ClientProgram}'が見つかりません", Machine.ReadLog());
    }

    [Fact]
    public void SystemInformationFailsWhenMsinfo32FailsOrIsMissing()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        var failing = Path.Combine(Machine.Root, "failing");
        // A shell script that exits with code 3, made executable and put first on PATH so it runs
        // instead of any real msinfo32.
        Machine.Write(Path.Combine(failing, "msinfo32"), "#!/bin/sh\nexit 3\n");
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(failing, "msinfo32")).WaitForExit();
        try
        {
            Environment.SetEnvironmentVariable("PATH", failing + Path.PathSeparator + path);
            Assert.False(CommandLine.MsInfo32());
            Assert.Contains("（終了コード：3）", Machine.ReadLog());

            // No msinfo32 can be found, so starting it throws and the exception is logged.
            Environment.SetEnvironmentVariable("PATH", "/nonexistent");
            Assert.False(CommandLine.MsInfo32());
            Assert.Contains("msinfo32の実行中に例外が発生しました", Machine.ReadLog());
        }
        finally
        {
            // PATH is restored even after a failed assert, so later tests see the original value.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
