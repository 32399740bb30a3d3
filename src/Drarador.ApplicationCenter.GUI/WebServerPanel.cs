/*
 * A Windows Forms control that lets the user start, stop and visit one application's web server.
 * Setting ApplicationInformation calls RefreshView, which asks the service whether the server is
 * running. RefreshView then enables either the start button or the stop and visit buttons and
 * shows the port or a not-started text. Each start or stop click calls the service first and then
 * RefreshView, so the controls match the new state.
 */
using System;
using System.Windows.Forms;
using Drarador.Data;
using Drarador;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// 用于操作WEB服务的面板。
    /// </summary>
    public partial class WebServerPanel : UserControl
    {
        /// <summary>
        /// 应用程序信息，指示要在该面板上控制开关WEB服务的一个应用程序。
        /// </summary>
        private ApplicationInformation applicationInformation;

        /// <summary>
        /// 构造对象。
        /// </summary>
        public WebServerPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取或设置应用程序信息，修改时，导致面板刷新。
        /// </summary>
        public ApplicationInformation ApplicationInformation
        {
            get
            {
                return this.applicationInformation;
            }
            set
            {
                this.applicationInformation = value;
                // Every assignment reruns RefreshView, even one that sets the same object or null.
                RefreshView();
            }
        }

        /// <summary>
        /// 刷新视图。
        /// </summary>
        private void RefreshView()
        {
            // On null nothing changes, so the controls keep their last state, or the designer
            // defaults of every button enabled and port "0" if none was ever set.
            if (this.applicationInformation != null)
            {
                ApplicationInformationService informationService = ApplicationCenterContext.Service<ApplicationInformationService>();
                if (informationService.IsWebServerRunning(applicationInformation.Id))
                {
                    this.startButton.Enabled = false;
                    this.stopButton.Enabled = true;
                    // The shown port is read through EnsureWebServer, the same call the start
                    // button uses.
                    this.portView.Text = informationService.EnsureWebServer(applicationInformation.Id).ToString();
                    this.visitButton.Enabled = true;
                }
                else
                {
                    this.startButton.Enabled = true;
                    this.stopButton.Enabled = false;
                    this.portView.Text = "<未启动WEB服务>";
                    this.visitButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// The click handlers read applicationInformation.Id, so ApplicationInformation must be set
        /// before any button is clicked.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e)
        {
            ApplicationCenterContext.Service<ApplicationInformationService>().StopWebServer(applicationInformation.Id);
            RefreshView();
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            ApplicationCenterContext.Service<ApplicationInformationService>().EnsureWebServer(applicationInformation.Id);
            RefreshView();
        }

        private void visitButton_Click(object sender, EventArgs e)
        {
            // WebServerHelper.Open obtains the port itself, so the port label is not read here.
            WebServerHelper.Open(this.applicationInformation);
        }
    }
}
