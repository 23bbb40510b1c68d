/*
 * Main window of a log collection tool. The Start handler runs each collection step enabled in a
 * flag set, on the UI thread, while a modeless progress form shows which step is running, and then
 * zips the results into an output folder. The details dialog edits that flag set and the output
 * folder. Both are kept in the form's fields between runs and start as every step and the desktop.
 * Client or server variants of a step run only when Common reports the matching install path, and
 * each run is wrapped by Common.WriteStartLog and WriteEndLog with the step's result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DocabLogCollector
{
    /// <summary>
    /// メインフォーム
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// プロセスを識別するnonce文字列
        /// </summary>
        private static readonly string guid = Guid.NewGuid().ToString().Replace("-", "");

        /// <summary>
        /// プロセス毎の採取ステータス
        /// </summary>
        [Flags]
        public enum ProcessFilters
        {
            /// <summary>
            /// Each member is a distinct bit, so steps combine with | and are tested with HasFlag;
            /// None is what the details dialog produces when every box is unchecked.
            /// </summary>
            None = 0,
            DocabLog = 0x01,
            InstallLog = 0x02,
            DbFile = 0x04,
            DbCheck = 0x08,
            ConfigFile = 0x10,
            DocabRegistry = 0x20,
            MSInfo32 = 0x40,
            NetworkCheck = 0x80,
            InstalledPrograms = 0x100,
            EventLog = 0x200,

            /// <summary>
            /// ALL is the OR of the ten step bits, 0x001 through 0x200, giving 0x3FF; as the
            /// initial filter it makes a first run without the details dialog collect every step.
            /// </summary>
            ALL = DocabLog | InstallLog | DbFile | DbCheck | ConfigFile | DocabRegistry | MSInfo32 | NetworkCheck | InstalledPrograms | EventLog
        }

        /// <summary>
        /// プロセス毎の採取ステータス
        /// </summary>
        private ProcessFilters filter = ProcessFilters.ALL;

        /// <summary>
        /// 採取先
        /// </summary>
        private string outputdir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        /// <summary>
        /// 採取ボタン
        /// </summary>
        private Button btnStart;

        /// <summary>
        /// 終了ボタン
        /// </summary>
        private Button btnClose;

        /// <summary>
        /// 詳細設定ボタン
        /// </summary>
        private Button btnDetails;

        private Label lblDescription2;
        /// <summary>
        /// The designer text of this label is only a suffix; MainForm_Load puts the application
        /// name in front of it.
        /// </summary>
        private Label lblDescription1;

        /// <summary>
        /// InitializeComponent here never assigns this container, so it stays null and Dispose
        /// skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainForm()
        {
            // Creates the controls and hooks up the Click handlers of the three buttons and the
            // Load handler; without this call none of the handlers below would run.
            InitializeComponent();
        }

        /// <summary>
        /// 採取開始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStart_Click(object sender, EventArgs e)
        {
            // The using block disposes the progress form on every exit path: the early return,
            // normal completion and the catch.
            using (var dialog = new ProgressForm())
            {
                try
                {
                    // 実行前の初期化
                    Common.Initialize();
                    // Common.Initialize must run before this check; on null the run stops before
                    // the progress form is shown and nothing is collected.
                    if (Common.OutputPath == null)
                    {
                        MessageBox.Show(this, "テンポラリフォルダが取得できませんでした", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // プログレスバーの設定
                    var count = Common.BitCount((int)filter);
                    // Maximum comes from Common.BitCount of the filter, and each enabled step
                    // below increments exactly once. For example, with DocabLog|EventLog the label
                    // reads 1/2 and then 2/2.
                    dialog.pgbGeneral.Maximum = count;
                    dialog.pgbGeneral.Value = 0;
                    // Show rather than ShowDialog, so this handler keeps running. Because the work
                    // blocks the UI thread, each step calls dialog.Refresh so the new text is
                    // painted before its long call starts.
                    dialog.Show(this);

                    // Both checks are evaluated once. A step whose side is not installed still
                    // advances the bar but writes no start or end log for that side.
                    var clientInstallCheck = !string.IsNullOrEmpty(Common.DocabInstallPath);
                    var serverInstallCheck = !string.IsNullOrEmpty(Common.DocabServerInstallPath);

                    if (filter.HasFlag(ProcessFilters.DocabLog))
                    {
                        // The bar is incremented before the work so that its Value is the 1-based
                        // position of the step now running, which the label shows.
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} どこでもキャビネットログ 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        if (clientInstallCheck)
                        {
                            Common.WriteStartLog("どこでもキャビネットログ（クライアント）");
                            // Passing true selects the client side and false the server side,
                            // matching the labels; the other per-side calls below follow the same
                            // convention.
                            Common.WriteEndLog("どこでもキャビネットログ（クライアント）", LocalFile.CollectDocabLogs(true));
                        }

                        if (serverInstallCheck)
                        {
                            Common.WriteStartLog("どこでもキャビネットログ（サーバー）");
                            Common.WriteEndLog("どこでもキャビネットログ（サーバー）", LocalFile.CollectDocabLogs(false));
                        }
                    }

                    if (filter.HasFlag(ProcessFilters.InstallLog))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} インストール、アップデートログ 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        Common.WriteStartLog("インストール、アップデートログ");
                        // Install logs are collected whenever the flag is set, with no
                        // install-path check.
                        Common.WriteEndLog("インストール、アップデートログ", LocalFile.CollectInstallLogs());
                    }

                    if (filter.HasFlag(ProcessFilters.DbFile))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} データベース 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        if (clientInstallCheck)
                        {
                            Common.WriteStartLog("データベース（クライアント）");
                            Common.WriteEndLog("データベース（クライアント）", LocalFile.CollectDBFiles(true));
                        }

                        if (serverInstallCheck)
                        {
                            Common.WriteStartLog("データベース（サーバー）");
                            Common.WriteEndLog("データベース（サーバー）", LocalFile.CollectDBFiles(false));
                        }
                    }

                    if (filter.HasFlag(ProcessFilters.DbCheck))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} データベース簡易診断中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        if (clientInstallCheck)
                        {
                            Common.WriteStartLog("データベース簡易診断（クライアント）");
                            // The database check uses the same true-for-client, false-for-server
                            // argument as the file collectors.
                            Common.WriteEndLog("データベース簡易診断（クライアント）", DatabaseCheck.Check(true));
                        }

                        if (serverInstallCheck)
                        {
                            Common.WriteStartLog("データベース簡易診断（サーバー）");
                            Common.WriteEndLog("データベース簡易診断（サーバー）", DatabaseCheck.Check(false));
                        }
                    }

                    if (filter.HasFlag(ProcessFilters.ConfigFile))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} コンフィグファイル 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        if (clientInstallCheck)
                        {
                            Common.WriteStartLog("コンフィグファイル（クライアント）");
                            Common.WriteEndLog("コンフィグファイル（クライアント）", LocalFile.CollectConfigFiles(true));
                        }

                        if (serverInstallCheck)
                        {
                            Common.WriteStartLog("コンフィグファイル（サーバー）");
                            Common.WriteEndLog("コンフィグファイル（サーバー）", LocalFile.CollectConfigFiles(false));
                        }
                    }

                    if (filter.HasFlag(ProcessFilters.DocabRegistry))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} どこでもキャビネット全体設定 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        if (clientInstallCheck)
                        {
                            Common.WriteStartLog("どこでもキャビネット全体設定（クライアント）");
                            Common.WriteEndLog("どこでもキャビネット全体設定（クライアント）", RegistryItem.ExportDocabSettings(true));
                        }

                        if (serverInstallCheck)
                        {
                            Common.WriteStartLog("どこでもキャビネット全体設定（サーバー）");
                            Common.WriteEndLog("どこでもキャビネット全体設定（サーバー）", RegistryItem.ExportDocabSettings(false));
                        }
                    }

                    if (filter.HasFlag(ProcessFilters.MSInfo32))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} システム情報 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        Common.WriteStartLog("システム情報");
                        // System information does not depend on either install path.
                        Common.WriteEndLog("システム情報", CommandLine.MsInfo32());
                    }

                    if (filter.HasFlag(ProcessFilters.NetworkCheck))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} ネットワーク診断中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        if (clientInstallCheck)
                        {
                            Common.WriteStartLog("ネットワーク診断（クライアント）");
                            // Both sides, and every run in this process, receive the same static
                            // guid string.
                            Common.WriteEndLog("ネットワーク診断（クライアント）", NetworkCheck.Check(guid, true));
                        }

                        if (serverInstallCheck)
                        {
                            Common.WriteStartLog("ネットワーク診断（サーバー）");
                            Common.WriteEndLog("ネットワーク診断（サーバー）", NetworkCheck.Check(guid, false));
                        }
                    }

                    if (filter.HasFlag(ProcessFilters.InstalledPrograms))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} インストールされているプログラム 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        Common.WriteStartLog("インストールされているプログラム");
                        Common.WriteEndLog("インストールされているプログラム", RegistryItem.ExportPrograms());
                    }

                    if (filter.HasFlag(ProcessFilters.EventLog))
                    {
                        dialog.pgbGeneral.Increment(1);
                        dialog.lblMessage.Text = string.Format("{0}/{1} イベントログ 取得中", dialog.pgbGeneral.Value, count);
                        dialog.Refresh();

                        Common.WriteStartLog("イベントログ");
                        Common.WriteEndLog("イベントログ", EventLogFile.Export());
                    }

                    // This check is not governed by the filter and not counted in the progress
                    // bar. It runs whenever the client path is set and logs whether the shell
                    // extension key exists.
                    if (clientInstallCheck)
                    {
                        Common.WriteStartLog("シェル拡張の登録");
                        Common.WriteEndLog("シェル拡張の登録", ExistDocabShellExtRegistryKey());
                    }

                    // ZIPファイルを作成する
                    var outputfile = Common.CreateZipFile(outputdir);

                    // ログファイルを採取先にコピーする
                    Common.CopyLogFile();

                    // テンポラリフォルダを削除する
                    Common.RemoveWorkFolder();

                    // 完了メッセージを送る
                    var message = string.Format("収集結果ファイル「{0}」を作成しました。", outputfile);
                    // Reached only after CreateZipFile, CopyLogFile and RemoveWorkFolder all
                    // return in that order; a throw from any of them or from a step goes to the
                    // catch and skips the rest.
                    MessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch(Exception e2)
                {
                    // The exception is named e2 so that it does not clash with the handler's e
                    // parameter. The log file path is added to the message only when
                    // Common.LogFilePath is set.
                    Common.WriteLog(e2);
                    var message = "エラーが発生しました。";
                    if (Common.LogFilePath != null)
                        message += string.Format("ログファイル「{0}」を確認してください。", Common.LogFilePath);
                    MessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// 終了ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closing the main form ends the application's message loop.
            Close();
        }

        /// <summary>
        /// 詳細設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDetails_Click(object sender, EventArgs e)
        {
            using (var dialog = new DetailsForm())
            {
                // The tags link each checkbox to its flag, so the two loops below find the flags
                // through Tag rather than through control names.
                dialog.cbxDocabLog.Tag = ProcessFilters.DocabLog;
                dialog.cbxInstallLog.Tag = ProcessFilters.InstallLog;
                dialog.cbxDbFile.Tag = ProcessFilters.DbFile;
                dialog.cbxDbCheck.Tag = ProcessFilters.DbCheck;
                dialog.cbxConfigFile.Tag = ProcessFilters.ConfigFile;
                dialog.cbxDocabRegistry.Tag = ProcessFilters.DocabRegistry;
                dialog.cbxMSInfo32.Tag = ProcessFilters.MSInfo32;
                dialog.cbxNetworkCheck.Tag = ProcessFilters.NetworkCheck;
                dialog.cbxInstalledPrograms.Tag = ProcessFilters.InstalledPrograms;
                dialog.cbxEventLog.Tag = ProcessFilters.EventLog;

                // Only controls placed directly in dialog.Controls are visited; each tagged
                // checkbox starts out reflecting the current filter.
                foreach (Control control in dialog.Controls)
                    if (control is CheckBox && control.Tag is ProcessFilters)
                        (control as CheckBox).Checked = this.filter.HasFlag((ProcessFilters)control.Tag);

                // The output folder box is prefilled with the current folder, initially the
                // desktop.
                dialog.txtOutput.Text = outputdir;

                // Cancel or closing the dialog leaves both filter and outputdir as they were.
                if (DialogResult.OK != dialog.ShowDialog(this))
                    return;

                // The filter is rebuilt from scratch so that unchecked boxes clear their bits.
                // Checking only InstallLog and EventLog gives 0x202. With nothing checked it stays
                // None, and the next Start runs no flagged steps but still builds the ZIP.
                this.filter = ProcessFilters.None;
                // The cast assumes that every checked checkbox in the dialog carries a
                // ProcessFilters tag, as set above.
                foreach (Control control in dialog.Controls)
                    if (control is CheckBox && (control as CheckBox).Checked)
                        this.filter |= (ProcessFilters)control.Tag;

                // The text is stored as typed and is later passed to Common.CreateZipFile as the
                // target folder.
                this.outputdir = dialog.txtOutput.Text;
            }
        }

        /// <summary>
        /// フォームロード
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Load runs once per form instance, so the application name is prefixed only once to
            // the window title.
            this.Text = Properties.Resources.AppName + " " + this.Text;
            // The label becomes the application name on one line, with the designer text on the
            // next.
            lblDescription1.Text = Properties.Resources.AppName + "\r\n" + lblDescription1.Text;
        }

        /// <summary>
        /// シェル拡張の存在確認
        /// </summary>
        /// <returns></returns>
        private bool ExistDocabShellExtRegistryKey()
        {
            var ret = false;

            Microsoft.Win32.RegistryKey regkey = null;
            try
            {
                // OpenSubKey opens the key read-only and returns null when it does not exist, so
                // the result is true only if the key is present under HKEY_LOCAL_MACHINE.
                regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\DocabShellExt.FileContextMenuExt");
                if (regkey == null)
                {
                    ret = false;
                }
                else
                {
                    ret = true;
                }
            }
            catch (NullReferenceException)
            {
                // シェル拡張が登録なし
                ret = false;
            }
            catch (Exception e2)
            {
                // Any other failure to read the registry is logged and reported as not registered.
                Common.WriteLog(e2);
                ret = false;
            }
            finally
            {
                // The key is closed whether or not a catch block ran.
                if (regkey != null)
                    regkey.Close();
            }

            return ret;
        }

        /// <summary>
        /// Designer layout: it creates the labels and buttons, positions them, and wires btnStart,
        /// btnClose and btnDetails to their Click handlers and the form to MainForm_Load.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.lblDescription1 = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnDetails = new System.Windows.Forms.Button();
            this.lblDescription2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblDescription1
            // 
            this.lblDescription1.AutoSize = true;
            this.lblDescription1.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblDescription1.Location = new System.Drawing.Point(25, 19);
            this.lblDescription1.Name = "lblDescription1";
            this.lblDescription1.Size = new System.Drawing.Size(138, 16);
            this.lblDescription1.TabIndex = 0;
            this.lblDescription1.Text = "のログを収集します。";
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(67, 130);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(139, 24);
            this.btnStart.TabIndex = 1;
            this.btnStart.Text = "収集開始";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(238, 130);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(139, 24);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "終了する";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnDetails
            // 
            this.btnDetails.Location = new System.Drawing.Point(357, 20);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(75, 24);
            this.btnDetails.TabIndex = 3;
            this.btnDetails.Text = "詳細設定";
            this.btnDetails.UseVisualStyleBackColor = true;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // lblDescription2
            // 
            this.lblDescription2.AutoSize = true;
            this.lblDescription2.Location = new System.Drawing.Point(38, 75);
            this.lblDescription2.Name = "lblDescription2";
            this.lblDescription2.Size = new System.Drawing.Size(157, 12);
            this.lblDescription2.TabIndex = 4;
            this.lblDescription2.Text = "※ログ収集には数分かかります。";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 197);
            this.Controls.Add(this.lblDescription2);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.lblDescription1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "ログ収集ツール";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// 破棄する前に、破棄が必要になったリソースに対して実行します。
        /// </summary>
        /// <param name="disposing"> マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released here, and only when called from Dispose rather
            // than from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
