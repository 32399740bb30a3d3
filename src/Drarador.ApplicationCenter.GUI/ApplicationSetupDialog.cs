/*
 * Collects the details for one new installation: application root directory, IIS site description,
 * port and host header, and SQL Server connection with an option to create the database. The
 * constructor fills in defaults from the package file name and the local MSDE setup.
 * ProcessCreation shows the dialog modally and calls Collect after OK, before the dialog is
 * disposed.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// 安装应用的对话框：根目录、站点与数据库，默认值取自发布包文件名。
    /// </summary>
    public class ApplicationSetupDialog : Form
    {
        private TableLayoutPanel layoutPanel;
        private TextBox rootDirectoryEdit;
        private TextBox siteCommentEdit;
        private NumericUpDown portEdit;
        private TextBox hostHeaderEdit;
        private TextBox serverEdit;
        private TextBox databaseEdit;
        private TextBox userEdit;
        private TextBox passwordEdit;
        private CheckBox creationCheckBox;
        private FlowLayoutPanel buttonPanel;
        private Button okButton;
        private Button cancelButton;

        public ApplicationSetupDialog(ApplicationSetupInformation applicationSetupInformation)
        {
            this.InitializeComponent();
            // 例如发布包 D:\setup\crm.isp 给出根目录 ...\Applications\crm、站点说明 crm 与数据库 crm。
            string name = Path.GetFileNameWithoutExtension(applicationSetupInformation.PublishingFilePath);
            this.rootDirectoryEdit.Text = Utils.Path.Combine(ApplicationEnvironment.DefaultApplicationRootDirectory, name);
            this.siteCommentEdit.Text = name;
            // 80 lies inside the 1 to 65535 range set in InitializeComponent, which runs first.
            this.portEdit.Value = 80;
            // With MSDE present, the server comes from the configured MSDE server; otherwise it is
            // the constant default. The user defaults to the MSDE sa constant, and the password
            // starts empty.
            this.serverEdit.Text = ApplicationEnvironment.IsMsdeInstalled
                ? ApplicationCenterProperties.Current.GetMsdeDatabaseServer() : Constant.DATABASE_SERVER;
            this.databaseEdit.Text = name;
            this.userEdit.Text = Constant.MSDE_DATABASE_SERVER_SA;
            this.creationCheckBox.Checked = true;
        }

        /// <summary>
        /// 按对话框中的值生成新应用的信息；WEB 物理路径为根目录下的 web 文件夹。
        /// </summary>
        public ApplicationInformation Collect()
        {
            ApplicationInformation information = new ApplicationInformation();
            // This is always a new Guid. ProcessCreation swaps in the stored object when the root
            // directory is already installed.
            information.Id = Guid.NewGuid();
            information.RootDirectory = this.rootDirectoryEdit.Text.Trim();
            information.Web = new ApplicationWebInformation();
            information.Web.SiteComment = this.siteCommentEdit.Text.Trim();
            information.Web.Port = Convert.ToInt32(this.portEdit.Value);
            information.Web.HostHeader = this.hostHeaderEdit.Text.Trim();
            // The web physical path is always the trimmed root combined with WEB_ROOT_DIRECTORY,
            // so the user cannot choose it separately.
            information.Web.PhysicalPath = Utils.Path.Combine(information.RootDirectory, ApplicationWebInformation.WEB_ROOT_DIRECTORY);
            information.Database = new ApplicationDatabaseInformation();
            information.Database.Server = this.serverEdit.Text.Trim();
            information.Database.Database = this.databaseEdit.Text.Trim();
            information.Database.User = this.userEdit.Text.Trim();
            // Unlike the other text fields, the password is not trimmed, so leading or trailing
            // spaces stay part of it.
            information.Database.Password = this.passwordEdit.Text;
            information.Database.Creation = this.creationCheckBox.Checked;
            information.Backup = new ApplicationBackupInformation();
            return information;
        }

        /// <summary>
        /// 根目录与站点说明为空时提示并留在对话框中，此时什么都还没有创建。
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.rootDirectoryEdit.Text.Trim()))
            {
                MessageBox.Show(this, "应用根目录不允许为空。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrEmpty(this.siteCommentEdit.Text.Trim()))
            {
                MessageBox.Show(this, "站点说明不允许为空。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Setting DialogResult closes the modal dialog. okButton has no DialogResult of its
            // own, so Enter (via AcceptButton) also goes through these checks, while Cancel and
            // Esc close the dialog without them.
            this.DialogResult = DialogResult.OK;
        }

        private void AddRow(string label, Control control)
        {
            Label text = new Label();
            text.Text = label;
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Left;
            // The table has two columns and fills its cells left to right, so each call adds one
            // label-and-field row in call order.
            control.Dock = DockStyle.Fill;
            this.layoutPanel.Controls.Add(text);
            this.layoutPanel.Controls.Add(control);
        }

        /// <summary>
        /// The buttons flow right to left, so Cancel sits at the right edge. buttonPanel is added
        /// after the fill panel, so it docks to the bottom first and the table takes the remaining
        /// space.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutPanel = new TableLayoutPanel();
            this.rootDirectoryEdit = new TextBox();
            this.siteCommentEdit = new TextBox();
            this.portEdit = new NumericUpDown();
            this.hostHeaderEdit = new TextBox();
            this.serverEdit = new TextBox();
            this.databaseEdit = new TextBox();
            this.userEdit = new TextBox();
            this.passwordEdit = new TextBox();
            this.creationCheckBox = new CheckBox();
            this.buttonPanel = new FlowLayoutPanel();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            this.rootDirectoryEdit.Name = "rootDirectoryEdit";
            this.siteCommentEdit.Name = "siteCommentEdit";
            this.portEdit.Name = "portEdit";
            this.portEdit.Minimum = 1;
            this.portEdit.Maximum = 65535;
            this.hostHeaderEdit.Name = "hostHeaderEdit";
            this.serverEdit.Name = "serverEdit";
            this.databaseEdit.Name = "databaseEdit";
            this.userEdit.Name = "userEdit";
            this.passwordEdit.Name = "passwordEdit";
            this.passwordEdit.UseSystemPasswordChar = true;
            this.creationCheckBox.Name = "creationCheckBox";
            this.creationCheckBox.Text = "新建数据库";
            // 
            // layoutPanel
            // 
            this.layoutPanel.ColumnCount = 2;
            this.layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.layoutPanel.Dock = DockStyle.Fill;
            this.layoutPanel.Padding = new Padding(8);
            this.AddRow("应用根目录", this.rootDirectoryEdit);
            this.AddRow("站点说明", this.siteCommentEdit);
            this.AddRow("端口", this.portEdit);
            this.AddRow("主机头", this.hostHeaderEdit);
            this.AddRow("数据库服务器", this.serverEdit);
            this.AddRow("数据库名称", this.databaseEdit);
            this.AddRow("用户名", this.userEdit);
            this.AddRow("密码", this.passwordEdit);
            this.AddRow(string.Empty, this.creationCheckBox);
            // 
            // buttonPanel
            // 
            this.okButton.Name = "okButton";
            this.okButton.Text = "确定";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Text = "取消";
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Controls.Add(this.okButton);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            this.buttonPanel.Height = 36;
            // 
            // ApplicationSetupDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(480, 320);
            this.Controls.Add(this.layoutPanel);
            this.Controls.Add(this.buttonPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplicationSetupDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "安装应用";
            this.ResumeLayout(false);
        }
    }
}
