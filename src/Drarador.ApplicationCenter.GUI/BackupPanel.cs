/*
 * Edits one application's automatic backup settings and runs manual backup, zip and shrink actions
 * against its MS SQL database. The ApplicationInformation setter copies saved
 * ApplicationBackupInformation into the controls, and Collect builds a fresh
 * ApplicationBackupInformation from them and stores it back on the caller's object. CheckedChanged
 * handlers keep the panels' Enabled state and the read-only target path box in step with the radio
 * buttons and check boxes. The setter should run before Load so the saved retention unit is kept,
 * and applicationInformation must hold a Database before any handler that builds the default path
 * or talks to the server runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Drarador.ApplicationCenter.Database.MsSql;
using ICSharpCode.SharpZipLib.Zip;

namespace Drarador.ApplicationCenter.GUI
{
	public class BackupPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Written only by the ApplicationInformation setter; ChangeEnable,
		/// specialDirectoryCheckBox_CheckedChanged, Backup and button5_Click all read its Database,
		/// so it must be set before the user can touch those controls.
		/// </summary>
		private ApplicationInformation applicationInformation;
		/// <summary>
		/// Designer container for non-visual components; Dispose releases it only when it was
		/// created.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox optionsGroupBox;
		private System.Windows.Forms.Panel deleteHistoryPanel;
		private System.Windows.Forms.NumericUpDown deleteHistoryInterval;
		private System.Windows.Forms.ComboBox deleteHistoryIntervalUnit;
		private System.Windows.Forms.CheckBox deleteHistoryCheckBox;
		private Drarador.ApplicationCenter.GUI.BackupTimetableEdit backupTimetableEdit;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton enableRadioButton;
		private System.Windows.Forms.RadioButton disableRadioButton;
		private System.Windows.Forms.CheckBox specialDirectoryCheckBox;
		private System.Windows.Forms.Panel specialDirectoryPanel;
		private System.Windows.Forms.TextBox specialDirectoryEdit;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog2;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Shows the folder backups go to, derived from the special directory or the backup root
		/// plus database name; Collect never reads it, and button4 opens it in Explorer.
		/// </summary>
		private System.Windows.Forms.TextBox backupTargetPathEdit;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.CheckBox shrinkCheckBox;
		private System.Windows.Forms.Button button5;
		/// <summary>
		/// Multiline text saved verbatim as PreCmd; an empty box stores an empty string, not null.
		/// </summary>
		private System.Windows.Forms.TextBox preCmdEdit;
		private System.Windows.Forms.Label label2;

		public BackupPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
		}

		#region 属性
		public ApplicationInformation ApplicationInformation
		{
			get
			{
				return this.applicationInformation;
			}
			set
			{
				this.applicationInformation = value;
				// With no application or no backup settings, the editors are disabled and nothing
				// else is loaded.
				if (this.applicationInformation == null || this.applicationInformation.Backup == null)
				{
					this.backupTimetableEdit.Enabled = false;
					this.optionsGroupBox.Enabled = false;
					return;
				}

				ApplicationBackupInformation info = this.applicationInformation.Backup;
				// The designer starts with disableRadioButton checked, so setting it again below
				// raises no CheckedChanged; that is why the disabled state is applied here
				// directly instead of through ChangeEnable.
				if (!info.Enable)
				{
					this.backupTimetableEdit.Enabled = false;
					this.optionsGroupBox.Enabled = false;
				}

				Drarador.Data.Timing.Timetable timetable = info.Timetable;
				if (timetable != null)
				{
					this.backupTimetableEdit.Timetable = timetable;
				}

				// Setting Checked raises ChangeEnable only if the state actually changes. That
				// handler re-enables the controls and overwrites backupTargetPathEdit, which is
				// why the target path is written again further down.
				if (info.Enable)
				{
					this.enableRadioButton.Checked = true;
				}
				else
				{
					this.disableRadioButton.Checked = true;
				}

				this.backupTimetableEdit.Timetable = info.Timetable;
				// The panel is set by hand as well because deleteHistoryCheckBox_CheckedChanged
				// fires only when Checked changes, and the designer already starts the box
				// checked.
				if (info.DeleteHistory)
				{
					this.deleteHistoryCheckBox.Checked = true;
					this.deleteHistoryPanel.Enabled = true;
				}
				else
				{
					this.deleteHistoryCheckBox.Checked = false;
					this.deleteHistoryPanel.Enabled = false;
				}

				// Assigning a Value outside Minimum..Maximum (1..10000) throws, so an out-of-range
				// saved timespan leaves the current value in place.
				if (info.ReserveTimespan >= this.deleteHistoryInterval.Minimum && 
					info.ReserveTimespan <= this.deleteHistoryInterval.Maximum)
				{
					this.deleteHistoryInterval.Value = info.ReserveTimespan;
				}

				// Items added here make the list non-empty, so BackupPanel_Load skips its own fill
				// and keeps the saved unit selected instead of the last one. This holds only when
				// this setter runs before Load.
				foreach (BackupReserveTimespanUnitWrapper wrapper in BackupReserveTimespanUnitWrapper.GetAll())
				{
					this.deleteHistoryIntervalUnit.Items.Add(wrapper);
					// Wrappers are new instances on every GetAll call, so the saved unit is found
					// by comparing Value, not by reference; with no match nothing is selected
					// here.
					if (wrapper.Value == info.ReserveTimespanUnit)
					{
						this.deleteHistoryIntervalUnit.SelectedItem = wrapper;
					}
				}

				// A null or empty SpecialDirectory means the default location; the panel is set
				// directly since the check box handler runs only on a change, and when it does run
				// it rewrites the target path.
				if (string.IsNullOrEmpty(info.SpecialDirectory))
				{
					this.specialDirectoryCheckBox.Checked = false;
					this.specialDirectoryPanel.Enabled = false;
				}
				else
				{
					this.specialDirectoryCheckBox.Checked = true;
					this.specialDirectoryPanel.Enabled = true;
				}
				this.specialDirectoryEdit.Text = info.SpecialDirectory;
				// Written after the special directory box, whose handler also sets the target path.
				this.backupTargetPathEdit.Text = info.GetTargetDirectory(ApplicationCenterContext.GlobalSettings);
				this.shrinkCheckBox.Checked = info.Shrink;
				this.preCmdEdit.Text = info.PreCmd;
			}
		}
		#endregion
		#region 事件响应
		/// <summary>
		/// Both radio buttons share this handler, so one switch calls it twice. Both calls read
		/// enableRadioButton and produce the same result.
		/// </summary>
		private void ChangeEnable(object sender, System.EventArgs e)
		{
			// For example, with the special directory box checked and its text set to a folder F,
			// the target path shows F; with the box unchecked or the text empty it shows the
			// global backup root joined with the database name.
			if (this.enableRadioButton.Checked)
			{
				this.backupTimetableEdit.Enabled = true;
				this.optionsGroupBox.Enabled = true;
				if (this.specialDirectoryCheckBox.Checked && 
					!string.IsNullOrEmpty(this.specialDirectoryEdit.Text))
				{
					this.backupTargetPathEdit.Text = this.specialDirectoryEdit.Text;
				}
				else
				{
                    // Needs ApplicationInformation set with a Database, since the default path is
                    // the backup root joined with the database name.
                    this.backupTargetPathEdit.Text = Drarador.Utils.Path.Combine(ApplicationCenterContext.GlobalSettings.GetBackupRootDirectory(), this.applicationInformation.Database.Database);
				}
			}
			else
			{
				this.backupTimetableEdit.Enabled = false;
				this.optionsGroupBox.Enabled = false;
				// Clearing the path makes button4_Click return at once, so a disabled backup never
				// opens Explorer.
				this.backupTargetPathEdit.Text = string.Empty;
			}
		}

		private void deleteHistoryCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// The retention count and unit are editable only while old-backup deletion is on.
			this.deleteHistoryPanel.Enabled = this.deleteHistoryCheckBox.Checked;
		}

		private void specialDirectoryCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.specialDirectoryPanel.Enabled = this.specialDirectoryCheckBox.Checked;

            // Unchecking falls back to the default root-plus-database path regardless of the radio
            // buttons, unlike ChangeEnable, which clears the path when backup is disabled.
            if (this.specialDirectoryCheckBox.Checked &&
                !string.IsNullOrEmpty(this.specialDirectoryEdit.Text))
            {
                this.backupTargetPathEdit.Text = this.specialDirectoryEdit.Text;
            }
            else
            {
                this.backupTargetPathEdit.Text = Drarador.Utils.Path.Combine(ApplicationCenterContext.GlobalSettings.GetBackupRootDirectory(), this.applicationInformation.Database.Database);
            }
		}

		private void BackupPanel_Load(object sender, System.EventArgs e)
		{
			// Fills the unit list only when the ApplicationInformation setter has not already done
			// so.
			if (this.deleteHistoryIntervalUnit.Items.Count == 0)
			{
				this.deleteHistoryIntervalUnit.Items.AddRange(BackupReserveTimespanUnitWrapper.GetAll());
				// GetAll lists Day, Week, Month, so the default unit is Month.
				this.deleteHistoryIntervalUnit.SelectedItem =
					this.deleteHistoryIntervalUnit.Items[this.deleteHistoryIntervalUnit.Items.Count - 1];
			}
		}

		private void button1_Click_1(object sender, System.EventArgs e)
		{
			// Disabled during the synchronous backup so it cannot be started twice. The finally
			// block re-enables it even when the backup throws.
			this.button1.Enabled = false;
			try
			{
				this.Backup(false);
			}
			finally
			{
				this.button1.Enabled = true;
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			this.button2.Enabled = false;
			try
			{
				this.Backup(true);
			}
			finally
			{
				this.button2.Enabled = true;
			}
		}

		/// <summary>
		/// Asks for a folder, has MsSqlHandler back up the application's database there and return
		/// the backup file path, then with zip true replaces that file by a zip archive holding it;
		/// cancelling the dialog does nothing.
		/// </summary>
		private void Backup(bool zip)
		{
			DialogResult result =
				this.folderBrowserDialog1.ShowDialog();
			if (result != DialogResult.OK)
			{
				return;
			}

			string backupDirectory = this.folderBrowserDialog1.SelectedPath;
            if (!Directory.Exists(backupDirectory))
            {
                MessageBox.Show(string.Format("目录{0}不存在！", backupDirectory),
                    "备份存放目录不存在",
                    MessageBoxButtons.OK);
            }

			ApplicationDatabaseInformation databaseInfo = this.applicationInformation.Database;
			string backupFile;
			// The handler is created per call and disposed right after the backup; only the
			// returned file path is used afterwards.
			using (MsSqlHandler handler = new MsSqlHandler(ApplicationCenterContext.GlobalSettings, databaseInfo))
			{
				backupFile =
					handler.Backup(databaseInfo.Database, backupDirectory);
			}

			if (zip)
			{
				// For example, a backup file "X.ext" is zipped to "X.zip" in the same chosen
				// directory.
				string backupFileName = Path.GetFileNameWithoutExtension(backupFile);
				string backupFileZip = Path.Combine(backupDirectory, backupFileName + ".zip");

				// 4<<20 is 4 * 1,048,576 = 4,194,304 bytes of file buffer.
				using (FileStream fs = File.Create(backupFileZip, 4<<20, FileOptions.None))
				{
					using (ZipOutputStream s = new ZipOutputStream(fs))
					{
						// SharpZipLib levels run from 0 (store) to 9 (smallest).
						s.SetLevel(8);
						// One 4096-byte buffer is reused for every read of the backup file.
						byte[] buffer = new byte[4096];
						WriteInZipOutputStream(s, backupFile, buffer);
						// Finish completes the entry and writes the archive's central directory,
						// which a reader needs to list the contents.
						s.Finish();
						s.Close();
					}
				}
				// The unzipped backup is deleted only after the zip stream is finished and closed.
				// If zipping throws, this line is never reached and the original file remains.
				File.Delete(backupFile);

				MessageBox.Show(string.Format("备份成功，备份文件路径为：{0}。", backupFileZip),
					"备份成功",
					MessageBoxButtons.OK);
			}
			else
			{			
				MessageBox.Show(string.Format("备份成功，备份文件路径为：{0}。", backupFile),
					"备份成功",
					MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Adds one entry named by the file's bare name, with no folders, and copies the whole file
		/// into it through the caller's buffer.
		/// </summary>
		private static void WriteInZipOutputStream(ZipOutputStream zipStream, string file, byte[] buffer)
		{
			ZipEntry entry = new ZipEntry(Path.GetFileName(file));
			// The entry is stamped with the time of zipping, not the backup file's own time.
			entry.DateTime = DateTime.Now;
			zipStream.PutNextEntry(entry);

			using (FileStream inputStream = File.OpenRead(file))
			{
				int count;
				// The loop ends when Read returns 0. The last pass writes zero bytes, which adds
				// nothing to the entry.
				do
				{
					count = inputStream.Read(buffer, 0, buffer.Length);
					zipStream.Write(buffer, 0, count);
				}
				while (count > 0);
			}
		}

		/// <summary>
		/// Picks the special backup folder; a cancelled dialog changes nothing.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e)
		{
			DialogResult result =
				this.folderBrowserDialog2.ShowDialog();
			if (result != DialogResult.OK)
			{
				return;
			}

			string backupDirectory = this.folderBrowserDialog2.SelectedPath;
            // Only an existing folder is accepted. It becomes both the special directory and the
            // shown target path.
            if (Directory.Exists(backupDirectory))
            {
                this.specialDirectoryEdit.Text = backupDirectory;
                this.backupTargetPathEdit.Text = backupDirectory;
            }
            else
            {
                MessageBox.Show(string.Format("目录{0}不存在！", backupDirectory),
                    "备份存放目录不存在",
                    MessageBoxButtons.OK);
            }
		}
		
		/// <summary>
		/// Replaces information.Backup with a new object instead of updating the existing one, so
		/// any setting not read from the controls here is lost.
		/// </summary>
		public void Collect(ApplicationInformation information)
		{
			ApplicationBackupInformation info = new ApplicationBackupInformation();
			// A disabled backup is stored with only Enable = false. The timetable, retention and
			// directory choices are dropped.
			if (!this.enableRadioButton.Checked)
			{
				info.Enable = false;
				information.Backup = info;
				return;
			}

			info.Enable = true;

			// The schedule comes from BackupTimetableEdit's own Collect.
			info.Timetable = this.backupTimetableEdit.Collect();

			if (this.deleteHistoryCheckBox.Checked)
			{
				info.DeleteHistory = true;
			}
			else
			{
				info.DeleteHistory = false;
			}

			// The control keeps its value within 1..10000, so the conversion to int cannot
			// overflow.
			info.ReserveTimespan = Convert.ToInt32(this.deleteHistoryInterval.Value);
			// Assumes a unit is selected. BackupPanel_Load or the ApplicationInformation setter
			// makes that selection.
			info.ReserveTimespanUnit = ((BackupReserveTimespanUnitWrapper)(this.deleteHistoryIntervalUnit.SelectedItem)).Value;
			// An unchecked box or an empty text both store null, meaning the default directory is
			// used.
			if (this.specialDirectoryCheckBox.Checked &&
				!string.IsNullOrEmpty(this.specialDirectoryEdit.Text))
			{
				info.SpecialDirectory = this.specialDirectoryEdit.Text;
			}
			else
			{
				info.SpecialDirectory = null;
			}
			info.Shrink = this.shrinkCheckBox.Checked;
			// Stored as typed, including an empty string; SpecialDirectory above is the only
			// setting normalised to null.
			info.PreCmd = this.preCmdEdit.Text;

			information.Backup = info;
		}

		/// <summary>
		/// Opens the current target folder in Explorer; an empty path, as when backup is disabled,
		/// returns silently.
		/// </summary>
		private void button4_Click(object sender, System.EventArgs e)
		{
			if (string.IsNullOrEmpty(this.backupTargetPathEdit.Text))
			{
				return;
			}

			// A target folder that does not exist yet is reported as having no backups.
			if (Directory.Exists(this.backupTargetPathEdit.Text))
			{
				// Explorer receives the target folder path as its argument.
				System.Diagnostics.Process.Start("Explorer.exe ", this.backupTargetPathEdit.Text);
			}
			else
			{
				MessageBox.Show("当前还没有产生任何备份文件。",
					"没有备份文件",
					MessageBoxButtons.OK,
					MessageBoxIcon.Information);
			}
		}
		#endregion

		#region 嵌套类
		/// <summary>
		/// Wraps a unit so the ComboBox shows its ToString text, while Value keeps the enum for
		/// saving.
		/// </summary>
		public sealed class BackupReserveTimespanUnitWrapper
		{
			/// <summary>
			/// The unit as stored in ApplicationBackupInformation.ReserveTimespanUnit.
			/// </summary>
			private readonly BackupReserveTimespanUnit value;

			public BackupReserveTimespanUnitWrapper(BackupReserveTimespanUnit value)
			{
				this.value = value;
			}

			public BackupReserveTimespanUnit Value
			{
				get
				{
					return this.value;
				}
			}

			/// <summary>
			/// 获取显示的内容
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				switch (this.value)
				{
					case BackupReserveTimespanUnit.Day:
						return "日";

					case BackupReserveTimespanUnit.Week:
						return "周";

					case BackupReserveTimespanUnit.Month:
						return "月";

					// Any unit without a case here shows its enum name.
					default:
						return this.value.ToString();
				}
			}

			/// <summary>
			/// Returns object[] so the result can go straight into ComboBox.Items.AddRange; each
			/// call builds new wrappers.
			/// </summary>
			public static object[] GetAll()
			{
				return new object[]{
                    new BackupReserveTimespanUnitWrapper(BackupReserveTimespanUnit.Day),
                    new BackupReserveTimespanUnitWrapper(BackupReserveTimespanUnit.Week),
                    new BackupReserveTimespanUnitWrapper(BackupReserveTimespanUnit.Month)};
			}
		}
		#endregion

		/// <summary>
		/// Shrinks the application's database on demand, independent of the shrink-after-backup
		/// option saved by Collect.
		/// </summary>
		private void button5_Click(object sender, EventArgs e)
		{
			button5.Enabled = false;
			try
			{
				// Shrink errors are shown to the user and not rethrown. The outer finally still
				// re-enables the button.
				try
				{
					// Reads Database through the public property, so ApplicationInformation must
					// already be set.
					using (MsSqlHandler handler = new MsSqlHandler(ApplicationCenterContext.GlobalSettings, this.ApplicationInformation.Database))
					{
						handler.ShrinkDatabaseSize(true);
					}
					MessageBox.Show("已成功完成数据库收缩任务！", "数据库收缩成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "收缩数据库时发生异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			finally
			{
				button5.Enabled = true;
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released when disposing is true; the base class disposes
			// the child controls.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.optionsGroupBox = new System.Windows.Forms.GroupBox();
            this.shrinkCheckBox = new System.Windows.Forms.CheckBox();
            this.button4 = new System.Windows.Forms.Button();
            this.backupTargetPathEdit = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.specialDirectoryPanel = new System.Windows.Forms.Panel();
            this.button3 = new System.Windows.Forms.Button();
            this.specialDirectoryEdit = new System.Windows.Forms.TextBox();
            this.specialDirectoryCheckBox = new System.Windows.Forms.CheckBox();
            this.deleteHistoryPanel = new System.Windows.Forms.Panel();
            this.deleteHistoryInterval = new System.Windows.Forms.NumericUpDown();
            this.deleteHistoryIntervalUnit = new System.Windows.Forms.ComboBox();
            this.deleteHistoryCheckBox = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button5 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.enableRadioButton = new System.Windows.Forms.RadioButton();
            this.disableRadioButton = new System.Windows.Forms.RadioButton();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.folderBrowserDialog2 = new System.Windows.Forms.FolderBrowserDialog();
            this.backupTimetableEdit = new Drarador.ApplicationCenter.GUI.BackupTimetableEdit();
            this.label2 = new System.Windows.Forms.Label();
            this.preCmdEdit = new System.Windows.Forms.TextBox();
            this.optionsGroupBox.SuspendLayout();
            this.specialDirectoryPanel.SuspendLayout();
            this.deleteHistoryPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.deleteHistoryInterval)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // optionsGroupBox
            // 
            this.optionsGroupBox.Controls.Add(this.preCmdEdit);
            this.optionsGroupBox.Controls.Add(this.label2);
            this.optionsGroupBox.Controls.Add(this.shrinkCheckBox);
            this.optionsGroupBox.Controls.Add(this.button4);
            this.optionsGroupBox.Controls.Add(this.backupTargetPathEdit);
            this.optionsGroupBox.Controls.Add(this.label1);
            this.optionsGroupBox.Controls.Add(this.specialDirectoryPanel);
            this.optionsGroupBox.Controls.Add(this.specialDirectoryCheckBox);
            this.optionsGroupBox.Controls.Add(this.deleteHistoryPanel);
            this.optionsGroupBox.Controls.Add(this.deleteHistoryCheckBox);
            this.optionsGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.optionsGroupBox.Location = new System.Drawing.Point(0, 268);
            this.optionsGroupBox.Name = "optionsGroupBox";
            this.optionsGroupBox.Size = new System.Drawing.Size(630, 182);
            this.optionsGroupBox.TabIndex = 8;
            this.optionsGroupBox.TabStop = false;
            this.optionsGroupBox.Text = "选项";
            // 
            // shrinkCheckBox
            // 
            this.shrinkCheckBox.AutoSize = true;
            this.shrinkCheckBox.Location = new System.Drawing.Point(423, 28);
            this.shrinkCheckBox.Name = "shrinkCheckBox";
            this.shrinkCheckBox.Size = new System.Drawing.Size(120, 16);
            this.shrinkCheckBox.TabIndex = 19;
            this.shrinkCheckBox.Text = "备份后收缩数据库";
            this.shrinkCheckBox.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(560, 62);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(48, 23);
            this.button4.TabIndex = 18;
            this.button4.Text = "查看";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // backupTargetPathEdit
            // 
            this.backupTargetPathEdit.Location = new System.Drawing.Point(158, 62);
            this.backupTargetPathEdit.Name = "backupTargetPathEdit";
            this.backupTargetPathEdit.ReadOnly = true;
            this.backupTargetPathEdit.Size = new System.Drawing.Size(395, 21);
            this.backupTargetPathEdit.TabIndex = 17;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(45, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 16;
            this.label1.Text = "备份存储位置";
            // 
            // specialDirectoryPanel
            // 
            this.specialDirectoryPanel.Controls.Add(this.button3);
            this.specialDirectoryPanel.Controls.Add(this.specialDirectoryEdit);
            this.specialDirectoryPanel.Enabled = false;
            this.specialDirectoryPanel.Location = new System.Drawing.Point(154, 93);
            this.specialDirectoryPanel.Name = "specialDirectoryPanel";
            this.specialDirectoryPanel.Size = new System.Drawing.Size(449, 28);
            this.specialDirectoryPanel.TabIndex = 15;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(405, 0);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(40, 23);
            this.button3.TabIndex = 1;
            this.button3.Text = "..";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // specialDirectoryEdit
            // 
            this.specialDirectoryEdit.Location = new System.Drawing.Point(4, 2);
            this.specialDirectoryEdit.Name = "specialDirectoryEdit";
            this.specialDirectoryEdit.Size = new System.Drawing.Size(395, 21);
            this.specialDirectoryEdit.TabIndex = 0;
            // 
            // specialDirectoryCheckBox
            // 
            this.specialDirectoryCheckBox.AutoSize = true;
            this.specialDirectoryCheckBox.Location = new System.Drawing.Point(28, 99);
            this.specialDirectoryCheckBox.Name = "specialDirectoryCheckBox";
            this.specialDirectoryCheckBox.Size = new System.Drawing.Size(120, 16);
            this.specialDirectoryCheckBox.TabIndex = 14;
            this.specialDirectoryCheckBox.Text = "特殊指定存储目录";
            this.specialDirectoryCheckBox.UseVisualStyleBackColor = true;
            this.specialDirectoryCheckBox.CheckedChanged += new System.EventHandler(this.specialDirectoryCheckBox_CheckedChanged);
            // 
            // deleteHistoryPanel
            // 
            this.deleteHistoryPanel.Controls.Add(this.deleteHistoryInterval);
            this.deleteHistoryPanel.Controls.Add(this.deleteHistoryIntervalUnit);
            this.deleteHistoryPanel.Location = new System.Drawing.Point(183, 19);
            this.deleteHistoryPanel.Name = "deleteHistoryPanel";
            this.deleteHistoryPanel.Size = new System.Drawing.Size(157, 31);
            this.deleteHistoryPanel.TabIndex = 13;
            // 
            // deleteHistoryInterval
            // 
            this.deleteHistoryInterval.Location = new System.Drawing.Point(3, 5);
            this.deleteHistoryInterval.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.deleteHistoryInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.deleteHistoryInterval.Name = "deleteHistoryInterval";
            this.deleteHistoryInterval.Size = new System.Drawing.Size(59, 21);
            this.deleteHistoryInterval.TabIndex = 11;
            this.deleteHistoryInterval.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // deleteHistoryIntervalUnit
            // 
            this.deleteHistoryIntervalUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deleteHistoryIntervalUnit.FormattingEnabled = true;
            this.deleteHistoryIntervalUnit.Location = new System.Drawing.Point(69, 5);
            this.deleteHistoryIntervalUnit.Name = "deleteHistoryIntervalUnit";
            this.deleteHistoryIntervalUnit.Size = new System.Drawing.Size(60, 20);
            this.deleteHistoryIntervalUnit.TabIndex = 12;
            // 
            // deleteHistoryCheckBox
            // 
            this.deleteHistoryCheckBox.AutoSize = true;
            this.deleteHistoryCheckBox.Checked = true;
            this.deleteHistoryCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.deleteHistoryCheckBox.Location = new System.Drawing.Point(28, 26);
            this.deleteHistoryCheckBox.Name = "deleteHistoryCheckBox";
            this.deleteHistoryCheckBox.Size = new System.Drawing.Size(144, 16);
            this.deleteHistoryCheckBox.TabIndex = 0;
            this.deleteHistoryCheckBox.Text = "删除早于此时间的备份";
            this.deleteHistoryCheckBox.UseVisualStyleBackColor = true;
            this.deleteHistoryCheckBox.CheckedChanged += new System.EventHandler(this.deleteHistoryCheckBox_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button5);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.enableRadioButton);
            this.panel1.Controls.Add(this.disableRadioButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(630, 44);
            this.panel1.TabIndex = 6;
            // 
            // button5
            // 
            this.button5.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button5.Location = new System.Drawing.Point(320, 8);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(80, 23);
            this.button5.TabIndex = 4;
            this.button5.Text = "收缩数据库";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // button2
            // 
            this.button2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button2.Location = new System.Drawing.Point(513, 8);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(105, 23);
            this.button2.TabIndex = 3;
            this.button2.Text = "手动备份并压缩";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button1.Location = new System.Drawing.Point(423, 8);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "手动备份";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // enableRadioButton
            // 
            this.enableRadioButton.AutoSize = true;
            this.enableRadioButton.Location = new System.Drawing.Point(154, 8);
            this.enableRadioButton.Name = "enableRadioButton";
            this.enableRadioButton.Size = new System.Drawing.Size(122, 20);
            this.enableRadioButton.TabIndex = 1;
            this.enableRadioButton.Text = "启用自动备份";
            this.enableRadioButton.UseVisualStyleBackColor = true;
            this.enableRadioButton.CheckedChanged += new System.EventHandler(this.ChangeEnable);
            // 
            // disableRadioButton
            // 
            this.disableRadioButton.AutoSize = true;
            this.disableRadioButton.Checked = true;
            this.disableRadioButton.Location = new System.Drawing.Point(15, 9);
            this.disableRadioButton.Name = "disableRadioButton";
            this.disableRadioButton.Size = new System.Drawing.Size(122, 20);
            this.disableRadioButton.TabIndex = 0;
            this.disableRadioButton.TabStop = true;
            this.disableRadioButton.Text = "禁用自动备份";
            this.disableRadioButton.UseVisualStyleBackColor = true;
            this.disableRadioButton.CheckedChanged += new System.EventHandler(this.ChangeEnable);
            // 
            // backupTimetableEdit
            // 
            this.backupTimetableEdit.Dock = System.Windows.Forms.DockStyle.Top;
            this.backupTimetableEdit.Location = new System.Drawing.Point(0, 44);
            this.backupTimetableEdit.Name = "backupTimetableEdit";
            this.backupTimetableEdit.Size = new System.Drawing.Size(630, 224);
            this.backupTimetableEdit.TabIndex = 7;
            this.backupTimetableEdit.Timetable = null;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(26, 135);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 12);
            this.label2.TabIndex = 20;
            this.label2.Text = "备份前执行命令";
            // 
            // preCmdEdit
            // 
            this.preCmdEdit.Location = new System.Drawing.Point(154, 132);
            this.preCmdEdit.Multiline = true;
            this.preCmdEdit.Name = "preCmdEdit";
            this.preCmdEdit.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.preCmdEdit.Size = new System.Drawing.Size(449, 40);
            this.preCmdEdit.TabIndex = 21;
            // 
            // BackupPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.optionsGroupBox);
            this.Controls.Add(this.backupTimetableEdit);
            this.Controls.Add(this.panel1);
            this.Name = "BackupPanel";
            this.Size = new System.Drawing.Size(630, 456);
            this.Load += new System.EventHandler(this.BackupPanel_Load);
            this.optionsGroupBox.ResumeLayout(false);
            this.optionsGroupBox.PerformLayout();
            this.specialDirectoryPanel.ResumeLayout(false);
            this.specialDirectoryPanel.PerformLayout();
            this.deleteHistoryPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.deleteHistoryInterval)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
