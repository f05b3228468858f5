namespace SuperMap.RealEstate.SecurityDevice.Manager
{
    partial class frmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lblIndex = new System.Windows.Forms.Label();
            this.numIndex = new System.Windows.Forms.NumericUpDown();
            this.btnFind = new System.Windows.Forms.Button();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnReset = new System.Windows.Forms.Button();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblKey = new System.Windows.Forms.Label();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.lblDate = new System.Windows.Forms.Label();
            this.txtDate = new System.Windows.Forms.TextBox();
            this.lblUrl = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnWrite = new System.Windows.Forms.Button();
            this.btnRead = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numIndex)).BeginInit();
            this.SuspendLayout();
            //
            // lblIndex
            //
            this.lblIndex.Location = new System.Drawing.Point(12, 15);
            this.lblIndex.Name = "lblIndex";
            this.lblIndex.Size = new System.Drawing.Size(60, 20);
            this.lblIndex.Text = "序号";
            //
            // numIndex
            //
            this.numIndex.Location = new System.Drawing.Point(80, 12);
            this.numIndex.Name = "numIndex";
            this.numIndex.Size = new System.Drawing.Size(60, 21);
            //
            // btnFind
            //
            this.btnFind.Location = new System.Drawing.Point(150, 10);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(75, 25);
            this.btnFind.Text = "查找";
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            //
            // lblVersion
            //
            this.lblVersion.Location = new System.Drawing.Point(235, 15);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(110, 20);
            //
            // btnReset
            //
            this.btnReset.Location = new System.Drawing.Point(355, 10);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(75, 25);
            this.btnReset.Text = "初始化";
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            //
            // lblName
            //
            this.lblName.Location = new System.Drawing.Point(12, 53);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(60, 20);
            this.lblName.Text = "名称";
            //
            // txtName
            //
            this.txtName.Location = new System.Drawing.Point(80, 50);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(350, 21);
            //
            // lblUser
            //
            this.lblUser.Location = new System.Drawing.Point(12, 83);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(60, 20);
            this.lblUser.Text = "用户";
            //
            // txtUser
            //
            this.txtUser.Location = new System.Drawing.Point(80, 80);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(350, 21);
            //
            // lblKey
            //
            this.lblKey.Location = new System.Drawing.Point(12, 113);
            this.lblKey.Name = "lblKey";
            this.lblKey.Size = new System.Drawing.Size(60, 20);
            this.lblKey.Text = "互验码";
            //
            // txtKey
            //
            this.txtKey.Location = new System.Drawing.Point(80, 110);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(350, 21);
            //
            // lblDate
            //
            this.lblDate.Location = new System.Drawing.Point(12, 143);
            this.lblDate.Name = "lblDate";
            this.lblDate.Size = new System.Drawing.Size(60, 20);
            this.lblDate.Text = "日期";
            //
            // txtDate
            //
            this.txtDate.Location = new System.Drawing.Point(80, 140);
            this.txtDate.Name = "txtDate";
            this.txtDate.Size = new System.Drawing.Size(350, 21);
            //
            // lblUrl
            //
            this.lblUrl.Location = new System.Drawing.Point(12, 173);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new System.Drawing.Size(60, 20);
            this.lblUrl.Text = "Url";
            //
            // txtUrl
            //
            this.txtUrl.Location = new System.Drawing.Point(80, 170);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(350, 21);
            //
            // lblPassword
            //
            this.lblPassword.Location = new System.Drawing.Point(12, 203);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(60, 20);
            this.lblPassword.Text = "密钥";
            //
            // txtPassword
            //
            this.txtPassword.Location = new System.Drawing.Point(80, 200);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(350, 21);
            this.txtPassword.PasswordChar = '*';
            //
            // btnWrite
            //
            this.btnWrite.Location = new System.Drawing.Point(274, 230);
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.Size = new System.Drawing.Size(75, 25);
            this.btnWrite.Text = "写入";
            this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
            //
            // btnRead
            //
            this.btnRead.Location = new System.Drawing.Point(355, 230);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(75, 25);
            this.btnRead.Text = "读取";
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            //
            // lblMessage
            //
            this.lblMessage.Location = new System.Drawing.Point(12, 265);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(418, 20);
            //
            // frmMain
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 297);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnRead);
            this.Controls.Add(this.btnWrite);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtUrl);
            this.Controls.Add(this.lblUrl);
            this.Controls.Add(this.txtDate);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.numIndex);
            this.Controls.Add(this.lblIndex);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "数字证书管理";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.numIndex)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblIndex;
        private System.Windows.Forms.NumericUpDown numIndex;
        private System.Windows.Forms.Button btnFind;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label lblKey;
        private System.Windows.Forms.TextBox txtKey;
        private System.Windows.Forms.Label lblDate;
        private System.Windows.Forms.TextBox txtDate;
        private System.Windows.Forms.Label lblUrl;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnWrite;
        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.Label lblMessage;
    }
}
