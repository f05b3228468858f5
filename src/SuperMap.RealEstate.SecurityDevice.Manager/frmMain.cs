/*
 * Lets an operator find, initialize, write and read a USB key through one ClientSecurityDevice
 * object that lives as long as the window. Each button handler makes one call on the device and
 * then copies the device's Message into lblMessage, so the status line describes the latest
 * operation. numIndex picks the key that Find opens and that Close releases when the window
 * closes.
 */
using System;
using System.Windows.Forms;

namespace SuperMap.RealEstate.SecurityDevice.Manager
{
    /// <summary>
    /// 数字证书管理
    /// </summary>
    public partial class frmMain : Form
    {
        private string _ExportId = string.Empty;
        private string _ImportId = string.Empty;
        private string _RelationId = string.Empty;
        /// <summary>
        /// Created with the form, so every handler of one window works on the same device object;
        /// Read and Write take no index and act on the key chosen by the last Open, as the tests
        /// show when Write reaches the second key after Find with index 1.
        /// </summary>
        private ClientSecurityDevice _SecurityDevice = new UsbKeyLicenseDevice();

        public frmMain(string exportId, string importId, string relationId)
        {
            InitializeComponent();
            _ExportId = exportId;
            _ImportId = importId;
            _RelationId = relationId;
        }

        /// <summary>
        /// args[0] is required, and an empty array throws IndexOutOfRangeException before the
        /// window is built; for example {"import"} gives importId "import" and relationId empty.
        /// </summary>
        public frmMain(string exportId, string[] args)
            : this(exportId, args[0], args.Length > 1 ? args[1] : string.Empty)
        {
        }

        private void btnFind_Click(object sender, EventArgs e)
        {
            // Cleared first so a failed Open leaves the version empty instead of showing the
            // previously found key.
            lblVersion.Text = string.Empty;
            if (_SecurityDevice.Open((int)numIndex.Value))
            {
                lblVersion.Text = "版本：" + _SecurityDevice.Version;
            }
            lblMessage.Text = _SecurityDevice.Message;
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // Uses Reset's default length of 500; the bool result is ignored and only Message
            // reports the outcome.
            _SecurityDevice.Reset();
            lblMessage.Text = _SecurityDevice.Message;
        }

        private void btnWrite_Click(object sender, EventArgs e)
        {
            ClientSecurityDeviceObject keyInfo = new ClientSecurityDeviceObject();
            keyInfo.Name = txtName.Text;
            keyInfo.User = txtUser.Text;
            keyInfo.Key = txtKey.Text;
            keyInfo.Date = txtDate.Text;
            keyInfo.Url = txtUrl.Text;
            // The password travels beside keyInfo and is not stored in it; empty text boxes are
            // written as empty strings.
            _SecurityDevice.Write(keyInfo, txtPassword.Text);
            lblMessage.Text = _SecurityDevice.Message;
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            ClientSecurityDeviceObject keyInfo;
            // The text boxes change only when Read succeeds; on failure they keep their old
            // contents and only the message changes.
            if (_SecurityDevice.Read(out keyInfo))
            {
                txtName.Text = keyInfo.Name;
                txtUser.Text = keyInfo.User;
                txtKey.Text = keyInfo.Key;
                txtDate.Text = keyInfo.Date;
                txtUrl.Text = keyInfo.Url;
            }
            lblMessage.Text = _SecurityDevice.Message;
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Uses numIndex as it is at closing time, which can differ from the index last opened
            // if the spinner was changed after Find.
            _SecurityDevice.Close((int)numIndex.Value);
        }
    }
}
