using DocabLogCollector;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The machine the tests run on: a registry of their own, stubs/ on PATH, and both applications
/// laid out as installed, where the program looks for them.
/// </summary>
static class Machine
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "DocabLogCollector.Tests");
    public static readonly string Stubs;
    public static readonly string ClientKey = Common.x64Arch ? @"SOFTWARE\Wow6432Node\IXLARIO CORPORATION\DocodemoCabinetClient" : @"SOFTWARE\IXLARIO CORPORATION\DocodemoCabinetClient";
    public const string ServerKey = @"SOFTWARE\IXLARIO CORPORATION\DocodemoCabinetServer";
    // Under the test runner, Application names the assembly that asks; the program's own code asks here.
    public static string ClientData => Path.Combine(Common.InstallLogPath, typeof(Common).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);
    public static string ServerData => Path.Combine(Common.InstallLogPath, "DocodemoCabinetServer");
    public static string ClientProgram => Path.Combine(Root, "client");
    public static string ServerProgram => Path.Combine(Root, "server");
    public static string Output => Path.Combine(Root, "output");
    public static string EventLogs => Path.Combine(Root, "eventlog");
    /// <summary>"秘密secret", stored as the application stores a proxy password.</summary>
    public const string StoredPassword = "B0npFDkty2spdfRINc+4wA==";

    static Machine()
    {
        // Read by Mono when the registry is first used.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        // Where stubs/advapi32.c finds the event logs.
        Environment.SetEnvironmentVariable("EVENTLOG_DIR", EventLogs);
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            dir = dir.Parent;
        Stubs = Path.Combine(dir.FullName, "stubs");
        Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>
    /// Both applications installed: registry keys with InstallPath and proxy settings, logs,
    /// databases, install info, config files and install logs.
    /// </summary>
    public static void Install()
    {
        Uninstall();
        using (var key = Registry.LocalMachine.CreateSubKey(ClientKey))
        {
            key.SetValue("InstallPath", ClientProgram);
            key.SetValue("ProxyUserMode", 0, RegistryValueKind.DWord);
            key.SetValue("ServerURL", "https://docab.example/");
            using (var account = key.CreateSubKey("Account01"))
                account.SetValue("UserName", "yamada");
            using (var other = key.CreateSubKey("Window"))
                other.SetValue("Width", 640, RegistryValueKind.DWord);
        }
        using (var key = Registry.LocalMachine.CreateSubKey(ServerKey))
        {
            key.SetValue("InstallPath", ServerProgram);
            key.SetValue("Port", 8443, RegistryValueKind.DWord);
        }
        var uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        foreach (var root in new[] { uninstall, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
            using (var key = Registry.LocalMachine.CreateSubKey(root + @"\{0001}"))
                key.SetValue("DisplayName", "Sample Viewer");

        Write(Path.Combine(ClientData, "log", "client.log"), "client log");
        Write(Path.Combine(ServerData, "log", "server.log"), "server log");
        Write(Path.Combine(ClientData, "InstallInfo.DocabClient.xml"), "<InstallInfo />");
        Write(Path.Combine(ServerData, "InstallInfo.DocabServer.xml"), "<InstallInfo />");
        Write(Path.Combine(Common.InstallLogPath, "setup.log"), "install log");
        Sqlite(Path.Combine(ClientData, "docab.db"), "CREATE TABLE CLNT_OBJECT(ID); INSERT INTO CLNT_OBJECT VALUES (1), (2); " +
            "CREATE TABLE JOBDATA(ID); CREATE TABLE NOTSYNCCABINET(ID); CREATE TABLE SEQUENCE(ID); CREATE TABLE SVR_OBJECT(ID);");
        Sqlite(Path.Combine(ClientData, "Account.db"), "CREATE TABLE ACCOUNT(NAME, MAIL); INSERT INTO ACCOUNT VALUES ('yamada', 'yamada@example.jp');");
        Sqlite(Path.Combine(ServerData, "server.db"), "CREATE TABLE CLNT_OBJECT(ID); CREATE TABLE SEQUENCE(ID); CREATE TABLE SVR_OBJECT(ID); CREATE TABLE SYNCCABINET(ID);");
        Write(Path.Combine(ClientProgram, "DocodemoCabinet.exe.config"), "<configuration />");
        Write(Path.Combine(ServerProgram, "DocodemoCabinetServer.exe.config"), "<configuration />");
        Write(Path.Combine(EventLogs, "Application.evtx"), "ElfFile application");
        Write(Path.Combine(EventLogs, "System.evtx"), "ElfFile system");
        Directory.CreateDirectory(Output);
    }

    public static void Uninstall()
    {
        Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
        foreach (var dir in new[] { Common.InstallLogPath, ClientProgram, ServerProgram, Output, EventLogs })
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
    }

    public static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    public static void Sqlite(string file, string sql)
    {
        using (var process = System.Diagnostics.Process.Start("sqlite3", $"\"{file}\" \"{sql}\""))
            process.WaitForExit();
    }

    /// <summary>Sets (or, with null, removes) appSettings values in the running program.</summary>
    public static void SetAppSettings(params string[] pairs)
    {
        // Mono's RefreshSection reads nothing again, so the configuration it holds is changed.
        // Reading AppSettings first makes Mono load the program's configuration.
        Assert.NotNull(ConfigurationManager.AppSettings);
        var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        var settings = ((Configuration)system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system)).AppSettings.Settings;
        for (int i = 0; i < pairs.Length; i += 2)
        {
            settings.Remove(pairs[i]);
            if (pairs[i + 1] != null)
                settings.Add(pairs[i], pairs[i + 1]);
        }
    }

    /// <summary>A run's state as Initialize leaves it, with the run's work folder.</summary>
    public static void StartRun()
    {
        Common.Initialize();
        Assert.NotNull(Common.OutputPath);
    }

    public static string ReadEntry(string zip, string name)
    {
        using (var archive = ZipFile.OpenRead(zip))
        using (var reader = new StreamReader(archive.GetEntry(name).Open(), Common.SJIS))
            return reader.ReadToEnd();
    }

    public static string ReadLog() => File.ReadAllText(Common.LogFilePath);

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    /// <summary>Chooses the output folder and the steps in 詳細設定.</summary>
    public static void Choose(Form form, string folder, params string[] boxes)
    {
        Click(form, "btnDetails", dialog =>
        {
            foreach (var box in dialog.Controls.OfType<CheckBox>())
                box.Checked = boxes.Contains(box.Name);
            ((TextBox)dialog.Controls["txtOutput"]).Text = folder;
            ((Button)dialog.Controls["btnOK"]).PerformClick();
        });
    }

    /// <summary>Runs 収集開始 with the given steps into Output, and returns the zip it names.</summary>
    public static string Collect(Form form, params string[] boxes)
    {
        Choose(form, Output, boxes);
        var messages = Click(form, "btnStart");
        var zip = Directory.GetFiles(Output, "*.zip").Single();
        Assert.Equal(new[] { $"収集結果ファイル「{zip}」を作成しました。" }, messages);
        return zip;
    }

    /// <summary>
    /// Clicks a button as a user would. Each modal window that opens meanwhile is handed to
    /// onDialog, and each message box is closed; their texts are returned.
    /// </summary>
    public static List<string> Click(Form form, string button, Action<Form> onDialog = null)
    {
        var messages = new List<string>();
        var seen = new HashSet<Form>();
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f.Modal && seen.Add(f)).ToList())
                {
                    var text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(open));
                        open.Close();
                    }
                    else
                    {
                        // Posted, so that a window it opens in turn is met by a later tick.
                        open.BeginInvoke(new Action(() => onDialog(open)));
                    }
                }
            };
            timer.Start();
            ((Button)form.Controls[button]).PerformClick();
        }
        return messages;
    }
}

/// <summary>A test with both applications installed and the main window open.</summary>
public abstract class InstalledTest : IDisposable
{
    protected readonly MainForm form = new MainForm();

    protected InstalledTest()
    {
        Machine.Install();
        form.Show();
    }

    public virtual void Dispose()
    {
        form.Dispose();
        Machine.Uninstall();
    }
}
