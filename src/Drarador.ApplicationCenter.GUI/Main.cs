/*
 * Lists installed applications from the background service and edits the selected one. Selecting
 * an entry hands it to the backup and web server panels and enables the tabs and buttons; with no
 * selection both stay disabled, so the button handlers can rely on a selected application. Save,
 * update and uninstall each go through ApplicationCenterContext.Service and report errors in a
 * message box. Update and uninstall also reload the list afterwards, whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Drarador.ApplicationCenter.Database;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// 主窗口：已安装应用的列表；所选应用的备份设置与内置 WEB 服务，以及保存、更新与卸载。
    /// </summary>
    public class Main : Form
    {
        private ListBox applicationList;
        private TabControl tabControl;
        private TabPage backupPage;
        private TabPage webServerPage;
        private BackupPanel backupPanel;
        private WebServerPanel webServerPanel;
        private FlowLayoutPanel buttonPanel;
        private Button saveButton;
        private Button updateButton;
        private Button uninstallButton;
        private OpenFileDialog publishingFileDialog;

        public Main()
        {
            this.InitializeComponent();
        }

        private ApplicationInformation SelectedApplication
        {
            // The as cast returns null when nothing is selected.
            get { return this.applicationList.SelectedItem as ApplicationInformation; }
        }

        /// <summary>
        /// 从后台服务重新读取应用列表。
        /// </summary>
        internal void RefreshList()
        {
            List<ApplicationInformation> applications = ApplicationCenterContext.Service<ApplicationInformationService>().List();
            // Rebinding replaces the whole list. The handler is called directly so the panels and
            // the enabled state follow the new selection, including when the list is empty.
            this.applicationList.DataSource = applications;
            this.applicationList_SelectedIndexChanged(this, EventArgs.Empty);
        }

        private void Main_Load(object sender, EventArgs e)
        {
            // Load fires once per form instance. ApplicationCenterContext reuses the instance, so
            // later installations call RefreshList themselves.
            this.RefreshList();
        }

        private void applicationList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ApplicationInformation information = this.SelectedApplication;
            this.tabControl.Enabled = information != null;
            this.buttonPanel.Enabled = information != null;
            // With no selection, the panels keep the last application they were given but are
            // disabled.
            if (information != null)
            {
                this.backupPanel.ApplicationInformation = information;
                this.webServerPanel.ApplicationInformation = information;
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            ApplicationInformation information = this.SelectedApplication;
            try
            {
                // Only the backup panel writes into the selected object here before it is saved
                // and announced to both services.
                this.backupPanel.Collect(information);
                ApplicationInformationService service = ApplicationCenterContext.Service<ApplicationInformationService>();
                service.Save(information);
                service.InformChanged(information);
                ApplicationCenterContext.Service<ApplicationDatabaseService>().InformChanged(information);
                MessageBox.Show("应用设置已保存。", "保存成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "保存应用设置时发生错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            ApplicationInformation information = this.SelectedApplication;
            // For example, display name X and extension .isp give the filter X|*.isp.
            this.publishingFileDialog.Filter = string.Format("{0}|*{1}", ApplicationCenterProperties.Current.PublishingDisplayName,
                ApplicationCenterProperties.Current.PublishingExtension);
            if (this.publishingFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // 更新通过应用的内置 WEB 服务进行，所以先确保其启动，再读回带端口号的应用信息。
                ApplicationInformationService service = ApplicationCenterContext.Service<ApplicationInformationService>();
                service.EnsureWebServer(information.Id);
                service.TryGet(information.Id, out information);
                new Updater(information, this.publishingFileDialog.FileName).Update();
                MessageBox.Show("应用已更新。", "更新成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "更新应用时发生错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The list is reloaded whether or not the update succeeded.
            this.RefreshList();
        }

        private void uninstallButton_Click(object sender, EventArgs e)
        {
            ApplicationInformation information = this.SelectedApplication;
            if (MessageBox.Show(string.Format("确定要卸载应用{0}吗？", information.FriendlyName), "卸载应用",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // Only the first question can cancel; these two only choose what Uninstaller removes.
            bool deleteFiles = MessageBox.Show("是否同时删除应用的文件？", "卸载应用",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            bool deleteDatabase = MessageBox.Show("是否同时删除应用的数据库？", "卸载应用",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            try
            {
                // Uninstall runs before the record is deleted, so if it throws, the application
                // stays registered and stays in the list.
                new Uninstaller(information).Uninstall(deleteFiles, deleteDatabase);
                ApplicationCenterContext.Service<ApplicationInformationService>().DeleteApplication(information.Id);
                ApplicationCenterContext.Service<ApplicationDatabaseService>().InformDeleted(information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "卸载应用时发生错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.RefreshList();
        }

        /// <summary>
        /// Docking is laid out from the last control added, so buttonPanel spans the full bottom
        /// edge, the list takes the left side above it, and the tabs fill the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.applicationList = new ListBox();
            this.tabControl = new TabControl();
            this.backupPage = new TabPage();
            this.webServerPage = new TabPage();
            this.backupPanel = new BackupPanel();
            this.webServerPanel = new WebServerPanel();
            this.buttonPanel = new FlowLayoutPanel();
            this.saveButton = new Button();
            this.updateButton = new Button();
            this.uninstallButton = new Button();
            this.publishingFileDialog = new OpenFileDialog();
            this.tabControl.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // applicationList
            // 
            this.applicationList.DisplayMember = "FriendlyName";
            this.applicationList.Dock = DockStyle.Left;
            this.applicationList.Name = "applicationList";
            this.applicationList.Width = 220;
            this.applicationList.SelectedIndexChanged += new EventHandler(this.applicationList_SelectedIndexChanged);
            // 
            // backupPanel, webServerPanel
            // 
            this.backupPanel.Dock = DockStyle.Fill;
            this.backupPanel.Name = "backupPanel";
            this.webServerPanel.Dock = DockStyle.Fill;
            this.webServerPanel.Name = "webServerPanel";
            this.backupPage.Controls.Add(this.backupPanel);
            this.backupPage.Text = "数据库备份";
            this.webServerPage.Controls.Add(this.webServerPanel);
            this.webServerPage.Text = "内置WEB服务";
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.backupPage);
            this.tabControl.Controls.Add(this.webServerPage);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Name = "tabControl";
            // 
            // buttonPanel
            // 
            this.saveButton.Name = "saveButton";
            this.saveButton.Text = "保存";
            this.saveButton.Click += new EventHandler(this.saveButton_Click);
            this.updateButton.AutoSize = true;
            this.updateButton.Name = "updateButton";
            this.updateButton.Text = "更新应用";
            this.updateButton.Click += new EventHandler(this.updateButton_Click);
            this.uninstallButton.AutoSize = true;
            this.uninstallButton.Name = "uninstallButton";
            this.uninstallButton.Text = "卸载应用";
            this.uninstallButton.Click += new EventHandler(this.uninstallButton_Click);
            this.buttonPanel.Controls.Add(this.saveButton);
            this.buttonPanel.Controls.Add(this.updateButton);
            this.buttonPanel.Controls.Add(this.uninstallButton);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            this.buttonPanel.Height = 36;
            this.buttonPanel.Name = "buttonPanel";
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.applicationList);
            this.Controls.Add(this.buttonPanel);
            this.Name = "Main";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Constant.TOOL_DISPLAY_NAME;
            this.Load += new EventHandler(this.Main_Load);
            this.tabControl.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
