/*
 * Drives MainForm as a user would, through Machine.Click: the window title, the close button, the
 * details dialog and whole collection runs. The dialog test checks that all ten steps start
 * selected and that OK with nothing chosen shows a warning and keeps the dialog open. It also
 * checks that OK applies the selection to the private filter and outputdir fields and that Cancel
 * discards changes. The collection tests read the started steps from the copied log and the
 * entries from the zip, and check that a missing input fails only its own step.
 */
using DocabLogCollector;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MainFormTests : InstalledTest
{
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
        string title = null;
        bool[] shown = null;
        var openAfterEmptyOk = false;
        // This callback runs inside the dialog's modal loop, posted there by the Click timer.
        var warnings = Machine.Click(form, "btnDetails", dialog =>
        {
            // Read here, asserted below: the dialog's handlers run in its own message loop.
            title = dialog.Text;
            shown = dialog.Controls.OfType<CheckBox>().Select(b => b.Checked).ToArray();
            foreach (var box in dialog.Controls.OfType<CheckBox>())
                box.Checked = false;
            var ok = (Button)dialog.Controls["btnOK"];
            // With every box cleared, OK raises the warning message box, which Click closes and
            // returns.
            ok.PerformClick();
            // Next, once the dialog's own loop has run on for a while.
            var later = new Timer { Interval = 300, Enabled = true };
            later.Tick += (s, e) =>
            {
                later.Dispose();
                // True here shows that OK with nothing selected left the dialog open.
                openAfterEmptyOk = dialog.Visible;
                ((CheckBox)dialog.Controls["cbxDocabLog"]).Checked = true;
                ((CheckBox)dialog.Controls["cbxEventLog"]).Checked = true;
                ((TextBox)dialog.Controls["txtOutput"]).Text = Machine.Output;
                ok.PerformClick();
            };
        });
        Assert.Equal("DocabLogCollector ログ収集ツール", title);
        // Ten check boxes, all checked by default.
        Assert.Equal(Enumerable.Repeat(true, 10), shown);
        Assert.True(openAfterEmptyOk);
        Assert.Equal(new[] { "収集するログが選択されていません" }, warnings);
        var selected = MainForm.ProcessFilters.DocabLog | MainForm.ProcessFilters.EventLog;
        Assert.Equal(selected, Machine.Field<MainForm.ProcessFilters>(form, "filter"));
        Assert.Equal(Machine.Output, Machine.Field<string>(form, "outputdir"));

        bool[] shownAgain = null;
        Machine.Click(form, "btnDetails", dialog =>
        {
            shownAgain = dialog.Controls.OfType<CheckBox>().Select(b => b.Checked).ToArray();
            ((CheckBox)dialog.Controls["cbxDbFile"]).Checked = true;
            ((TextBox)dialog.Controls["txtOutput"]).Text = "/";
            ((Button)dialog.Controls["btnCancel"]).PerformClick();
        });
        // The dialog reopens with only the two boxes applied by the earlier OK.
        Assert.Equal(2, shownAgain.Count(c => c));
        // Cancel keeps the values OK applied, despite the cbxDbFile tick and the "/" folder.
        Assert.Equal(selected, Machine.Field<MainForm.ProcessFilters>(form, "filter"));
        Assert.Equal(Machine.Output, Machine.Field<string>(form, "outputdir"));
    }

    [Fact]
    public void CollectionZipsEveryStepCopiesTheLogAndRemovesTheWorkFolder()
    {
        var zip = Machine.Collect(form, "cbxDocabLog", "cbxInstallLog", "cbxDbFile", "cbxConfigFile", "cbxDocabRegistry", "cbxMSInfo32", "cbxInstalledPrograms");
        // The work folder is gone once the run ends.
        Assert.False(Directory.Exists(Common.OutputPath));
        var log = File.ReadAllText(Path.ChangeExtension(zip, ".log"));
        foreach (var step in new[] { "どこでもキャビネットログ（クライアント）", "どこでもキャビネットログ（サーバー）", "インストール、アップデートログ",
            "データベース（クライアント）", "コンフィグファイル（サーバー）", "どこでもキャビネット全体設定（クライアント）", "システム情報",
            "インストールされているプログラム", "シェル拡張の登録" })
        {
            Assert.Contains(step + " 開始", log);
        }
        Assert.Contains("インストールされているプログラム 終了（成功）", log);
        // This step is started and fails here, yet the run still finishes and reports its zip.
        Assert.Contains("シェル拡張の登録 終了（失敗）", log);
        // The database check was not chosen, so it writes nothing to the log.
        Assert.DoesNotContain("データベース簡易診断", log);

        using (var archive = ZipFile.OpenRead(zip))
        {
            // Backslashes are normalized so that entry names compare with '/'.
            var names = archive.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
            foreach (var name in new[] { "どこでもキャビネットログ（クライアント）/client.log", "どこでもキャビネットログ（サーバー）/server.log",
                "インストール、アップデートログ/setup.log", "データベース（クライアント）/docab.db", "データベース（サーバー）/server.db", "コンフィグファイル（クライアント）/InstallInfo.DocabClient.xml",
                "コンフィグファイル（クライアント）/DocodemoCabinet.exe.config", "コンフィグファイル（サーバー）/DocodemoCabinetServer.exe.config",
                "システム情報/msinfo32.txt", "インストールされているプログラム/InstalledProgram.txt" })
            {
                Assert.Contains(name, names);
            }
        }
        var text = Machine.ReadEntry(zip, "どこでもキャビネット全体設定（クライアント）/DocabCommonSetting.txt");
        Assert.Contains($@"[HKEY_LOCAL_MACHINE\{Machine.ClientKey}]", text);
        Assert.Contains("ServerURL (String) = https://docab.example/", text);
        Assert.Contains("UserName (String) = yamada", text);
        // Width sits under the Window subkey, which the settings dump leaves out, while the
        // Account01 value is included.
        Assert.DoesNotContain("Width", text);
    }

    [Fact]
    public void MissingInputFailsItsStepOnlyAndAnEndedRunNamesTheLog()
    {
        Directory.Delete(Path.Combine(Machine.ServerData, "log"), true);
        var zip = Machine.Collect(form, "cbxDocabLog");
        var log = File.ReadAllText(Path.ChangeExtension(zip, ".log"));
        Assert.Contains("どこでもキャビネットログ（クライアント） 終了（成功）", log);
        Assert.Contains("どこでもキャビネットログ（サーバー） 終了（失敗）", log);

        // The chosen output folder does not exist, so making the zip throws
        // DirectoryNotFoundException and the message points to the log in the work folder.
        Machine.Choose(form, Path.Combine(Machine.Output, "missing"), "cbxDocabLog");
        var messages = Machine.Click(form, "btnStart");
        Assert.Equal(new[] { $"エラーが発生しました。ログファイル「{Common.LogFilePath}」を確認してください。" }, messages);
        Assert.Contains("DirectoryNotFoundException", Machine.ReadLog());
        // That failed run leaves its work folder behind, so the test removes it.
        Directory.Delete(Common.OutputPath, true);
    }
}
