using DocabLogCollector;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MainFormTests : IDisposable
{
    private readonly MainForm form = new MainForm();

    public MainFormTests()
    {
        Machine.Install();
        Machine.SetAppSettings("DiagnosticUploadURL", "http://127.0.0.1:9/upload", "DiagnosticDownloadURL", "http://127.0.0.1:9/download",
            "NetworkTimeout", "5", "NetworkPutDataSize", "1");
        form.Show();
    }

    public void Dispose()
    {
        form.Dispose();
        Machine.Uninstall();
    }

    private void ChooseOutput(string folder, params string[] boxes)
    {
        Machine.Click(form, "btnDetails", dialog =>
        {
            foreach (var box in dialog.Controls.OfType<CheckBox>())
                box.Checked = boxes.Contains(box.Name);
            ((TextBox)dialog.Controls["txtOutput"]).Text = folder;
            ((Button)dialog.Controls["btnOK"]).PerformClick();
        });
    }

    [Fact]
    public void MainWindowIsTitledWithTheAppName()
    {
        Assert.Equal("DocabLogCollector ログ収集ツール", form.Text);
    }

    [Fact]
    public void FinishClosesTheWindow()
    {
        Machine.Click(form, "btnClose");
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void DetailsShowTheSelectionRefuseNoneAndApplyOnlyOnOk()
    {
        bool[] shown = null;
        var warnings = Machine.Click(form, "btnDetails", dialog =>
        {
            Assert.Equal("DocabLogCollector ログ収集ツール", dialog.Text);
            shown = dialog.Controls.OfType<CheckBox>().Select(b => b.Checked).ToArray();
            foreach (var box in dialog.Controls.OfType<CheckBox>())
                box.Checked = false;
            var ok = (Button)dialog.Controls["btnOK"];
            ok.PerformClick();
            Assert.True(dialog.Visible);
            ((CheckBox)dialog.Controls["cbxDocabLog"]).Checked = true;
            ((CheckBox)dialog.Controls["cbxEventLog"]).Checked = true;
            ((TextBox)dialog.Controls["txtOutput"]).Text = Machine.Output;
            ok.PerformClick();
        });
        Assert.Equal(10, shown.Length);
        Assert.All(shown, Assert.True);
        Assert.Equal(new[] { "収集するログが選択されていません" }, warnings);
        Assert.Equal(MainForm.ProcessFilters.DocabLog | MainForm.ProcessFilters.EventLog, Machine.Field<MainForm.ProcessFilters>(form, "filter"));
        Assert.Equal(Machine.Output, Machine.Field<string>(form, "outputdir"));

        Machine.Click(form, "btnDetails", dialog =>
        {
            Assert.True(((CheckBox)dialog.Controls["cbxEventLog"]).Checked);
            Assert.False(((CheckBox)dialog.Controls["cbxDbFile"]).Checked);
            ((CheckBox)dialog.Controls["cbxDbFile"]).Checked = true;
            ((TextBox)dialog.Controls["txtOutput"]).Text = "/";
            ((Button)dialog.Controls["btnCancel"]).PerformClick();
        });
        Assert.Equal(MainForm.ProcessFilters.DocabLog | MainForm.ProcessFilters.EventLog, Machine.Field<MainForm.ProcessFilters>(form, "filter"));
        Assert.Equal(Machine.Output, Machine.Field<string>(form, "outputdir"));
    }

    [Fact]
    public void CollectionZipsEveryStepCopiesTheLogAndRemovesTheWorkFolder()
    {
        ChooseOutput(Machine.Output, "cbxDocabLog", "cbxInstallLog", "cbxDbFile", "cbxConfigFile", "cbxDocabRegistry", "cbxMSInfo32", "cbxInstalledPrograms");
        var messages = Machine.Click(form, "btnStart");

        var zip = Directory.GetFiles(Machine.Output, "*.zip").Single();
        Assert.Equal(new[] { $"収集結果ファイル「{zip}」を作成しました。" }, messages);
        Assert.False(Directory.Exists(Common.OutputPath));
        var log = File.ReadAllText(Path.ChangeExtension(zip, ".log"));
        foreach (var step in new[] { "どこでもキャビネットログ（クライアント）", "どこでもキャビネットログ（サーバー）", "インストール、アップデートログ",
            "データベース（クライアント）", "コンフィグファイル（サーバー）", "どこでもキャビネット全体設定（クライアント）", "システム情報",
            "インストールされているプログラム", "シェル拡張の登録" })
        {
            Assert.Contains(step + " 開始", log);
        }
        Assert.Contains("インストールされているプログラム 終了（成功）", log);
        Assert.Contains("シェル拡張の登録 終了（失敗）", log);
        Assert.DoesNotContain("データベース簡易診断", log);

        using (var archive = ZipFile.OpenRead(zip))
        {
            var names = archive.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
            foreach (var name in new[] { "どこでもキャビネットログ（クライアント）/client.log", "どこでもキャビネットログ（サーバー）/server.log",
                "インストール、アップデートログ/setup.log", "コンフィグファイル（クライアント）/InstallInfo.DocabClient.xml",
                "コンフィグファイル（クライアント）/DocodemoCabinet.exe.config", "コンフィグファイル（サーバー）/DocodemoCabinetServer.exe.config",
                "システム情報/msinfo32.txt", "インストールされているプログラム/InstalledProgram.txt" })
            {
                Assert.Contains(name, names);
            }
            var settings = archive.GetEntry("どこでもキャビネット全体設定（クライアント）/DocabCommonSetting.txt");
            using (var reader = new StreamReader(settings.Open(), Common.SJIS))
            {
                var text = reader.ReadToEnd();
                Assert.Contains($@"[HKEY_LOCAL_MACHINE\{Machine.ClientKey}]", text);
                Assert.Contains("ServerURL (String) = https://docab.example/", text);
                Assert.Contains("UserName (String) = yamada", text);
                Assert.DoesNotContain("Width", text);
            }
        }
    }

    [Fact]
    public void MissingInputFailsItsStepOnlyAndAnEndedRunNamesTheLog()
    {
        Directory.Delete(Path.Combine(Machine.ServerData, "log"), true);
        ChooseOutput(Machine.Output, "cbxDocabLog");
        Machine.Click(form, "btnStart");
        Assert.Single(Directory.GetFiles(Machine.Output, "*.zip"));
        var log = File.ReadAllText(Directory.GetFiles(Machine.Output, "*.log").Single());
        Assert.Contains("どこでもキャビネットログ（クライアント） 終了（成功）", log);
        Assert.Contains("どこでもキャビネットログ（サーバー） 終了（失敗）", log);

        ChooseOutput(Path.Combine(Machine.Output, "missing"), "cbxDocabLog");
        var messages = Machine.Click(form, "btnStart");
        Assert.Equal(new[] { $"エラーが発生しました。ログファイル「{Common.LogFilePath}」を確認してください。" }, messages);
        Assert.Contains("DirectoryNotFoundException", Machine.ReadLog());
    }
}
