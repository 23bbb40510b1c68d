using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DocabLogCollector
{
    /// <summary>
    /// A modeless progress window. MainForm shows it and drives its bar and label directly through
    /// the internal fields.
    /// </summary>
    public class ProgressForm : Form
    {
        public ProgressForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// フォーム起動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressForm_Load(object sender, EventArgs e)
        {
            // The application name is prefixed to the designer title once, on load.
            lblTitle.Text = Properties.Resources.AppName + " " + lblTitle.Text;
        }

        /// <summary>
        /// MainForm calls this after each step's text is set. Under Mono the labels, each a window
        /// of its own, are not drawn by the form's Refresh, and what is drawn is held back until it
        /// is flushed; so each control is updated and the drawing flushed here, without processing
        /// other messages (clicks on the main window wait until the run ends).
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            foreach (Control control in Controls) control.Update();
            using (var graphics = CreateGraphics()) graphics.Flush(FlushIntention.Sync);
        }

        /// <summary>
        /// Its Maximum and Value are set by MainForm before each run.
        /// </summary>
        internal ProgressBar pgbGeneral;
        internal Label lblMessage;
        internal Label lblTitle;

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.pgbGeneral = new System.Windows.Forms.ProgressBar();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pgbGeneral
            // 
            this.pgbGeneral.Location = new System.Drawing.Point(35, 82);
            this.pgbGeneral.Name = "pgbGeneral";
            this.pgbGeneral.Size = new System.Drawing.Size(380, 30);
            this.pgbGeneral.Step = 1;
            this.pgbGeneral.TabIndex = 3;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(35, 46);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(380, 23);
            this.lblMessage.TabIndex = 2;
            this.lblMessage.Text = "準備中";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblTitle
            // 
            this.lblTitle.Location = new System.Drawing.Point(35, 16);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(380, 16);
            this.lblTitle.TabIndex = 4;
            this.lblTitle.Text = "ログ収集ツール";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(450, 150);
            this.ControlBox = false;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pgbGeneral);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.ProgressForm_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
