/*
 * Shows a modal dialog for choosing which log sources to collect, all checked by default, and a
 * save folder. OK closes the dialog only when at least one tagged checkbox is checked; otherwise a
 * warning appears and it stays open. The checkboxes and output box are internal, so code in the
 * assembly can read the choices afterwards.
 */
namespace DocabLogCollector
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class DetailsForm : Form
    {
        private Button btnCancel;
        private Button btnOK;
        private Label label1;
        internal CheckBox cbxNetworkCheck;
        internal CheckBox cbxDbCheck;
        internal CheckBox cbxDocabRegistry;
        internal CheckBox cbxInstalledPrograms;
        internal CheckBox cbxMSInfo32;
        internal CheckBox cbxConfigFile;
        internal CheckBox cbxDbFile;
        internal CheckBox cbxEventLog;
        internal CheckBox cbxInstallLog;
        internal CheckBox cbxDocabLog;
        private Label lblOutput;
        private Button btnOutput;
        internal TextBox txtOutput;
        private System.ComponentModel.IContainer components = null;

        public DetailsForm()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // ログが1つでも選択されているかをチェック
            foreach (Control ctl in Controls)
            {
                // Only a control whose Tag holds a MainForm.ProcessFilters value counts.
                // InitializeComponent sets no Tag, so each checkbox needs one assigned on the
                // instance, or every click shows the warning.
                if (ctl.Tag is DocabLogCollector.MainForm.ProcessFilters && (ctl as CheckBox).Checked == true)
                {
                    DialogResult = DialogResult.OK;
                    return;
                }
            }

            // ログが1つも選択されていない旨を表示し、FormのCloseを抑止する
            MessageBox.Show(this, "収集するログが選択されていません", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // The dialog is closed with OK only above, so here it stays open. A DialogResult on
            // btnOK would close it before this handler runs under Mono.
        }

        private void btnOutput_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // The browser opens at the current folder. The textbox is read-only, so this
                // dialog is how the user changes it, and Cancel leaves the old path.
                dlg.SelectedPath = txtOutput.Text;

                if (DialogResult.OK == dlg.ShowDialog(this))
                {
                    txtOutput.Text = dlg.SelectedPath;
                }
            }
        }

        private void DetailsForm_Load(object sender, EventArgs e)
        {
            // Runs once on load, so the designer title "ログ収集ツール" gets the app name and a space in
            // front of it.
            Text = Properties.Resources.AppName + " " + Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            cbxNetworkCheck = new CheckBox();
            cbxDbCheck = new CheckBox();
            cbxDocabRegistry = new CheckBox();
            cbxInstalledPrograms = new CheckBox();
            cbxMSInfo32 = new CheckBox();
            cbxConfigFile = new CheckBox();
            cbxDbFile = new CheckBox();
            cbxEventLog = new CheckBox();
            cbxInstallLog = new CheckBox();
            cbxDocabLog = new CheckBox();
            btnCancel = new Button();
            btnOK = new Button();
            label1 = new Label();
            lblOutput = new Label();
            txtOutput = new TextBox();
            btnOutput = new Button();
            SuspendLayout();
            // 
            // cbxNetworkCheck
            // 
            cbxNetworkCheck.AutoSize = true;
            cbxNetworkCheck.Checked = true;
            cbxNetworkCheck.CheckState = CheckState.Checked;
            cbxNetworkCheck.Location = new Point(135, 231);
            cbxNetworkCheck.Name = "cbxNetworkCheck";
            cbxNetworkCheck.Size = new Size(124, 16);
            cbxNetworkCheck.TabIndex = 8;
            cbxNetworkCheck.Text = "ネットワーク診断結果";
            cbxNetworkCheck.UseVisualStyleBackColor = true;
            // 
            // cbxDbCheck
            // 
            cbxDbCheck.AutoSize = true;
            cbxDbCheck.Checked = true;
            cbxDbCheck.CheckState = CheckState.Checked;
            cbxDbCheck.Location = new Point(135, 135);
            cbxDbCheck.Name = "cbxDbCheck";
            cbxDbCheck.Size = new Size(153, 16);
            cbxDbCheck.TabIndex = 4;
            cbxDbCheck.Text = "データベース簡易診断結果";
            cbxDbCheck.UseVisualStyleBackColor = true;
            // 
            // cbxDocabRegistry
            // 
            cbxDocabRegistry.AutoSize = true;
            cbxDocabRegistry.Checked = true;
            cbxDocabRegistry.CheckState = CheckState.Checked;
            cbxDocabRegistry.Location = new Point(135, 183);
            cbxDocabRegistry.Name = "cbxDocabRegistry";
            cbxDocabRegistry.Size = new Size(159, 16);
            cbxDocabRegistry.TabIndex = 6;
            cbxDocabRegistry.Text = "どこでもキャビネット全体設定";
            cbxDocabRegistry.UseVisualStyleBackColor = true;
            // 
            // cbxInstalledPrograms
            // 
            cbxInstalledPrograms.AutoSize = true;
            cbxInstalledPrograms.Checked = true;
            cbxInstalledPrograms.CheckState = CheckState.Checked;
            cbxInstalledPrograms.Location = new Point(135, 255);
            cbxInstalledPrograms.Name = "cbxInstalledPrograms";
            cbxInstalledPrograms.Size = new Size(171, 16);
            cbxInstalledPrograms.TabIndex = 9;
            cbxInstalledPrograms.Text = "インストールされているプログラム";
            cbxInstalledPrograms.UseVisualStyleBackColor = true;
            // 
            // cbxMSInfo32
            // 
            cbxMSInfo32.AutoSize = true;
            cbxMSInfo32.Checked = true;
            cbxMSInfo32.CheckState = CheckState.Checked;
            cbxMSInfo32.Location = new Point(135, 207);
            cbxMSInfo32.Name = "cbxMSInfo32";
            cbxMSInfo32.Size = new Size(144, 16);
            cbxMSInfo32.TabIndex = 7;
            cbxMSInfo32.Text = "システム情報（msinfo32）";
            cbxMSInfo32.UseVisualStyleBackColor = true;
            // 
            // cbxConfigFile
            // 
            cbxConfigFile.AutoSize = true;
            cbxConfigFile.Checked = true;
            cbxConfigFile.CheckState = CheckState.Checked;
            cbxConfigFile.Location = new Point(135, 159);
            cbxConfigFile.Name = "cbxConfigFile";
            cbxConfigFile.Size = new Size(99, 16);
            cbxConfigFile.TabIndex = 5;
            cbxConfigFile.Text = "コンフィグファイル";
            cbxConfigFile.UseVisualStyleBackColor = true;
            // 
            // cbxDbFile
            // 
            cbxDbFile.AutoSize = true;
            cbxDbFile.Checked = true;
            cbxDbFile.CheckState = CheckState.Checked;
            cbxDbFile.Location = new Point(135, 111);
            cbxDbFile.Name = "cbxDbFile";
            cbxDbFile.Size = new Size(81, 16);
            cbxDbFile.TabIndex = 3;
            cbxDbFile.Text = "データベース";
            cbxDbFile.UseVisualStyleBackColor = true;
            // 
            // cbxEventLog
            // 
            cbxEventLog.AutoSize = true;
            cbxEventLog.Checked = true;
            cbxEventLog.CheckState = CheckState.Checked;
            cbxEventLog.Location = new Point(135, 279);
            cbxEventLog.Name = "cbxEventLog";
            cbxEventLog.Size = new Size(205, 16);
            cbxEventLog.TabIndex = 10;
            cbxEventLog.Text = "イベントログ（システム、アプリケーション）";
            cbxEventLog.UseVisualStyleBackColor = true;
            // 
            // cbxInstallLog
            // 
            cbxInstallLog.AutoSize = true;
            cbxInstallLog.Checked = true;
            cbxInstallLog.CheckState = CheckState.Checked;
            cbxInstallLog.Location = new Point(135, 87);
            cbxInstallLog.Name = "cbxInstallLog";
            cbxInstallLog.Size = new Size(158, 16);
            cbxInstallLog.TabIndex = 2;
            cbxInstallLog.Text = "インストール、アップデートログ";
            cbxInstallLog.UseVisualStyleBackColor = true;
            // 
            // cbxDocabLog
            // 
            cbxDocabLog.AutoSize = true;
            cbxDocabLog.Checked = true;
            cbxDocabLog.CheckState = CheckState.Checked;
            cbxDocabLog.Location = new Point(135, 63);
            cbxDocabLog.Name = "cbxDocabLog";
            cbxDocabLog.Size = new Size(129, 16);
            cbxDocabLog.TabIndex = 1;
            cbxDocabLog.Text = "どこでもキャビネットログ";
            cbxDocabLog.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(254, 361);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(139, 24);
            btnCancel.TabIndex = 15;
            btnCancel.Text = "キャンセル";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            btnOK.Location = new Point(82, 361);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(139, 24);
            btnOK.TabIndex = 14;
            btnOK.Text = "設定";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(81, 21);
            label1.Name = "label1";
            label1.Size = new Size(312, 12);
            label1.TabIndex = 0;
            label1.Text = "収集するどこでもキャビネットのログ、データベースを選択してください\r";
            // 
            // lblOutput
            // 
            lblOutput.AutoSize = true;
            lblOutput.Location = new Point(35, 326);
            lblOutput.Name = "lblOutput";
            lblOutput.Size = new Size(41, 12);
            lblOutput.TabIndex = 11;
            lblOutput.Text = "保存先";
            // 
            // txtOutput
            // 
            txtOutput.BackColor = Color.White;
            txtOutput.Location = new Point(82, 323);
            txtOutput.Name = "txtOutput";
            txtOutput.ReadOnly = true;
            txtOutput.Size = new Size(311, 19);
            txtOutput.TabIndex = 12;
            // 
            // btnOutput
            // 
            btnOutput.Location = new Point(399, 320);
            btnOutput.Name = "btnOutput";
            btnOutput.Size = new Size(49, 24);
            btnOutput.TabIndex = 13;
            btnOutput.Text = "参照...";
            btnOutput.UseVisualStyleBackColor = true;
            btnOutput.Click += new EventHandler(btnOutput_Click);
            // 
            // DetailsForm
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(474, 412);
            Controls.Add(txtOutput);
            Controls.Add(lblOutput);
            Controls.Add(cbxNetworkCheck);
            Controls.Add(cbxDbCheck);
            Controls.Add(cbxDocabRegistry);
            Controls.Add(cbxInstalledPrograms);
            Controls.Add(cbxMSInfo32);
            Controls.Add(cbxConfigFile);
            Controls.Add(cbxDbFile);
            Controls.Add(cbxEventLog);
            Controls.Add(cbxInstallLog);
            Controls.Add(cbxDocabLog);
            Controls.Add(btnCancel);
            Controls.Add(btnOutput);
            Controls.Add(btnOK);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DetailsForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "ログ収集ツール";
            Load += new EventHandler(DetailsForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
