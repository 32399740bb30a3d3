namespace Drarador.ApplicationCenter.GUI
{
    partial class WebServerPanel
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

        /// <summary>
        /// 设计器支持所需的方法。
        /// </summary>
        private void InitializeComponent()
        {
            this.startButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.portView = new System.Windows.Forms.Label();
            this.visitButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(221, 192);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(75, 23);
            this.startButton.TabIndex = 0;
            this.startButton.Text = "启动";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(101, 192);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(75, 23);
            this.stopButton.TabIndex = 1;
            this.stopButton.Text = "停止";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(47, 78);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "端口号";
            // 
            // portView
            // 
            this.portView.AutoSize = true;
            this.portView.Location = new System.Drawing.Point(99, 78);
            this.portView.Name = "portView";
            this.portView.Size = new System.Drawing.Size(11, 12);
            this.portView.TabIndex = 3;
            this.portView.Text = "0";
            // 
            // visitButton
            // 
            this.visitButton.Location = new System.Drawing.Point(101, 131);
            this.visitButton.Name = "visitButton";
            this.visitButton.Size = new System.Drawing.Size(75, 23);
            this.visitButton.TabIndex = 4;
            this.visitButton.Text = "访问";
            this.visitButton.UseVisualStyleBackColor = true;
            this.visitButton.Click += new System.EventHandler(this.visitButton_Click);
            // 
            // WebServerPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.visitButton);
            this.Controls.Add(this.portView);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.startButton);
            this.Name = "WebServerPanel";
            this.Size = new System.Drawing.Size(441, 297);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label portView;
        private System.Windows.Forms.Button visitButton;
    }
}
