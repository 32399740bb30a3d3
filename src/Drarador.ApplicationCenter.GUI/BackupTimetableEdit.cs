/*
 * Loads a backup schedule (a Timetable) into a set of Windows Forms controls, and builds a new
 * Timetable from what the user picks. Assigning the Timetable property calls Refresh. Refresh
 * reads the first trigger as a Cron and the daily, weekly or monthly calendar to choose a
 * frequency mode. It then hands the day-of-week, day-of-month and time-of-day details to
 * RefreshWeekly, RefreshMonthly and RefreshTime. Two shared radio handlers keep exactly one
 * frequency panel visible and one time panel enabled. Collect goes the other way: it reads only
 * the controls, never the stored timetable, and writes a Cron plus calendars that Refresh can read
 * back into the same mode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq;

using Drarador.Data.Timing;
using Drarador.ApplicationCenter.Database;
using Drarador.ApplicationCenter.IIS;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// Editor control for one backup schedule. Callers assign Timetable to show a schedule and call
    /// Collect to get the edited one. The two stay independent, because the control state, not the
    /// field, is the source of Collect's result.
    /// </summary>
    public class BackupTimetableEdit : UserControl
    {
        /// <summary>
        /// Holds the last assigned timetable; Collect never updates it.
        /// </summary>
        private Timetable timetable = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton monthlyRadioButton;
        private System.Windows.Forms.RadioButton weeklyRadioButton;
        private System.Windows.Forms.RadioButton dailyRadioButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox frequencyGroupBox;
        /// <summary>
        /// The daily, weekly and monthly panels share one location inside frequencyGroupBox.
        /// FrequencyRadioButton_CheckedChanged keeps only one of them visible.
        /// </summary>
        private System.Windows.Forms.Panel dailyPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown dailyIntervalEdit;
        private System.Windows.Forms.Panel weeklyPanel;
        /// <summary>
        /// Holds the seven day check boxes. RefreshWeekly clears every CheckBox in it before
        /// checking days, so extra check boxes added here would be cleared too.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.CheckBox weeklyMondayCheckBox;
        private System.Windows.Forms.CheckBox weeklyTuesdayCheckBox;
        private System.Windows.Forms.CheckBox weeklyWednesdayCheckBox;
        private System.Windows.Forms.CheckBox weeklyThursdayCheckBox;
        private System.Windows.Forms.CheckBox weeklyFridayCheckBox;
        private System.Windows.Forms.CheckBox weeklySaturdayCheckBox;
        private System.Windows.Forms.CheckBox weeklySundayCheckBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown weeklyIntervalEdit;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel monthlyPanel;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown monthlyIntervalEdit;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown monthlyDayEdit;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown momentMultipleMinuteEdit;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown momentMultipleHourEdit;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.RadioButton momentMultipleRadioButton;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown momentOnceMinuteEdit;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown momentOnceHourEdit;
        private System.Windows.Forms.RadioButton momentOnceRadioButton;
        /// <summary>
        /// Enabled only in repeating mode. It holds the hour interval (1..12) and the minute
        /// (0..59).
        /// </summary>
        private System.Windows.Forms.Panel momentMultiplePanel;
        /// <summary>
        /// Enabled only in once mode. It holds the hour (0..23) and the minute (0..59).
        /// </summary>
        private System.Windows.Forms.Panel momentOncePanel;

        /// <summary>
        /// The designer starts the control in daily and once mode with every value at its default.
        /// So Collect on a control with no assigned timetable gives a daily calendar with frequency
        /// 1, firing at 00:00:00.
        /// </summary>
        public BackupTimetableEdit()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The getter returns the last assigned object, not the edited state, so callers use
        /// Collect to read edits.
        /// </summary>
        public Timetable Timetable
        {
            get { return this.timetable; }
            set
            {
                this.timetable = value;
                // Assigning null keeps the controls as they are.
                if (value != null) this.Refresh(value);
            }
        }

        private void BackupTimetableEdit_Load(object sender, EventArgs e)
        {
            // The setter has already applied any assigned timetable, so this repeats it with the
            // same values.
            if(this.Timetable == null) return;
            this.Refresh(this.Timetable);
        }

        /// <summary>
        /// Value must not be null. The frequency mode is loaded first and the time of day second.
        /// </summary>
        private void Refresh(Timetable value)
        {
            // When there are no triggers, cron stays null. RefreshWeekly, RefreshMonthly and
            // RefreshTime then return at once, and the day and time controls keep their earlier
            // values.
            Cron cron = null;
            if (value.Triggers.Count > 0)
            {
                // Only the first trigger is read, and it must be a Cron, or the cast throws.
                cron = (Cron)value.Triggers.First();
            }
            DailyTimingCalendar daily;
            WeeklyTimingCalendar weekly;
            MonthlyTimingCalendar monthly;
            // A stored calendar decides the mode, with daily checked before weekly and weekly
            // before monthly. Cron fields are used only when none of these exists.
            if (value.Calendars.TryGet(out daily))
            {
                // Checking a radio that was unchecked raises CheckedChanged, and the shared
                // handler then shows the matching panel.
                this.dailyRadioButton.Checked = true;
                // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum.
                // This edit allows 1 up to its default maximum of 100.
                this.dailyIntervalEdit.Value = daily.Frequency;
                // The handler sets this caption too, but it does not fire when the radio was
                // already checked, so the caption is set here directly.
                this.frequencyGroupBox.Text = "按天";
            }
            else if (value.Calendars.TryGet(out weekly))
            {
                this.weeklyRadioButton.Checked = true;
                // The weekly interval edit accepts 1..100, so a larger frequency throws.
                this.weeklyIntervalEdit.Value = weekly.Frequency;
                this.RefreshWeekly(cron);
                this.frequencyGroupBox.Text = "按周";
            }
            else if (value.Calendars.TryGet(out monthly))
            {
                this.monthlyRadioButton.Checked = true;
                // The monthly interval edit accepts only 1..12, so a calendar frequency outside
                // that range throws here.
                this.monthlyIntervalEdit.Value = monthly.Frequency;
                this.RefreshMonthly(cron);
                this.frequencyGroupBox.Text = "按月";
            }
            else
            {
                // With no calendar, a set day of week wins over a set day of month. The interval
                // edits keep whatever they already showed.
                if (cron != null && (!cron.Dow.IsUnspecified))
                {
                    this.weeklyRadioButton.Checked = true;
                    this.RefreshWeekly(cron);
                    this.frequencyGroupBox.Text = "按周";
                }
                else if (cron != null && (!cron.Dom.IsUnspecified))
                {
                    this.monthlyRadioButton.Checked = true;
                    // For a range or list this shows the start of the first fragment, which must
                    // lie in 1..31. RefreshMonthly sets it again only for a single day.
                    this.monthlyDayEdit.Value = cron.Dom.First.Start;
                    this.RefreshMonthly(cron);
                    this.frequencyGroupBox.Text = "按月";
                }
                else
                {
                    // This branch also covers a missing Cron, and it falls back to every single
                    // day.
                    this.dailyRadioButton.Checked = true;
                    this.dailyIntervalEdit.Value = 1;
                    this.frequencyGroupBox.Text = "按日";
                }
            }

            // Runs after every branch, so the time of day is loaded whatever the frequency mode
            // is.
            this.RefreshTime(value, cron);
        }

        /// <summary>
        /// Fills the day check boxes from the Cron's day-of-week field. A null cron returns before
        /// the boxes are cleared, so they keep their earlier state.
        /// </summary>
        private void RefreshWeekly(Cron cron)
        {
            if (cron == null) return;
            // Days shown for an earlier timetable are cleared first.
            foreach (CheckBox checkBox in this.flowLayoutPanel1.Controls.OfType<CheckBox>())
            {
                checkBox.Checked = false;
            }
            // An unspecified day of week is shown as all seven days checked.
            if (cron.Dow.IsUnspecified)
            {
                this.SetAllWeeklyChecked();
            }
            // Fragments are expanded inclusively, so 2-6 checks Monday through Friday. Values
            // outside 1..7 fall through SetWeeklyChecked without effect.
            foreach (CronFragment fragment in cron.Dow)
            {
                for (int i = fragment.Start; i <= fragment.End; i++)
                {
                    this.SetWeeklyChecked(i);
                }
            }
        }

        /// <summary>
        /// Checks all seven boxes by passing 1 through 7 to SetWeeklyChecked.
        /// </summary>
        private void SetAllWeeklyChecked()
        {
            for (int i = 1; i < 8; i++)
            {
                this.SetWeeklyChecked(i);
            }
        }

        // Cron day of week: 1 = Sunday ... 7 = Saturday
        private void SetWeeklyChecked(int dayOfWeek)
        {
            // This numbering must stay in step with the AddPoint calls in Collect, or days would
            // shift when a schedule is saved and loaded again. For example, 2 maps to Monday both
            // ways.
            switch (dayOfWeek)
            {
                case 1:
                    this.weeklySundayCheckBox.Checked = true;
                    break;
                case 2:
                    this.weeklyMondayCheckBox.Checked = true;
                    break;
                case 3:
                    this.weeklyTuesdayCheckBox.Checked = true;
                    break;
                case 4:
                    this.weeklyWednesdayCheckBox.Checked = true;
                    break;
                case 5:
                    this.weeklyThursdayCheckBox.Checked = true;
                    break;
                case 6:
                    this.weeklyFridayCheckBox.Checked = true;
                    break;
                case 7:
                    this.weeklySaturdayCheckBox.Checked = true;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Loads the day-of-month edit. A null cron leaves the edit as it was.
        /// </summary>
        private void RefreshMonthly(Cron cron)
        {
            if (cron == null) return;
            // Only a single day of month is loaded; any other shape leaves the edit unchanged.
            if (cron.Dom.IsPoint) this.monthlyDayEdit.Value = cron.Dom.First.Start;
        }

        /// <summary>
        /// Chooses once or repeating mode from the Cron hour field. A null cron leaves both panels
        /// and the moment radios unchanged.
        /// </summary>
        private void RefreshTime(Timetable tt, Cron cron)
        {
            if (cron == null) return;
            // An unspecified hour means the backup repeats every few hours.
            if (cron.Hour.IsUnspecified)
            {
                // Checking the radio can fire MomentRadioButton_CheckedChanged, but the panel
                // states are set directly below so they are right even when no event fires.
                this.momentMultipleRadioButton.Checked = true;
                this.momentMultiplePanel.Enabled = true;
                this.momentOncePanel.Enabled = false;
                // A minute that is not a single value leaves the minute edit unchanged.
                if (cron.Minute.IsPoint) this.momentMultipleMinuteEdit.Value = cron.Minute.First.Start;
                HourlyTimingCalendar hourly;
                if(tt.Calendars.TryGet(out hourly))
                {
                    // The edit accepts 1..12, so a larger hourly frequency throws here.
                    this.momentMultipleHourEdit.Value = hourly.Frequency;
                }
                else
                {
                    // Without an hourly calendar the interval defaults to every hour.
                    this.momentMultipleHourEdit.Value = 1;
                }
            }
            else
            {
                this.momentOnceRadioButton.Checked = true;
                this.momentMultiplePanel.Enabled = false;
                this.momentOncePanel.Enabled = true;
                // A single hour must lie in 0..23 and a single minute in 0..59, the ranges of
                // these edits, or the Value setter throws.
                if (cron.Hour.IsPoint) this.momentOnceHourEdit.Value = cron.Hour.First.Start;
                if (cron.Minute.IsPoint) this.momentOnceMinuteEdit.Value = cron.Minute.First.Start;
            }
        }

        /// <summary>
        /// All three frequency radios share this handler, and it fires for the button losing the
        /// check as well. Hiding every panel first leaves exactly one visible. The monthly panel is
        /// the fallback when neither daily nor weekly is checked.
        /// </summary>
        private void FrequencyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Every panel is hidden first, so the order in which the radio events fire cannot
            // leave two panels visible.
            this.dailyPanel.Visible = false;
            this.weeklyPanel.Visible = false;
            this.monthlyPanel.Visible = false;
            if (dailyRadioButton.Checked)
            {
                this.dailyPanel.Visible = true;
                this.frequencyGroupBox.Text = "按天";
            }
            else if (weeklyRadioButton.Checked)
            {
                this.weeklyPanel.Visible = true;
                this.frequencyGroupBox.Text = "按周";
            }
            else
            {
                this.monthlyPanel.Visible = true;
                this.frequencyGroupBox.Text = "按月";
            }
        }

        /// <summary>
        /// Both moment radios share this handler, and only the panel for the chosen mode stays
        /// editable.
        /// </summary>
        private void MomentRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Keyed only on the once radio, so any state where it is not checked enables the
            // repeating panel.
            if (momentOnceRadioButton.Checked)
            {
                this.momentOncePanel.Enabled = true;
                this.momentMultiplePanel.Enabled = false;
            }
            else
            {
                this.momentOncePanel.Enabled = false;
                this.momentMultiplePanel.Enabled = true;
            }
        }
        
        /// <summary>
        /// Builds a new Timetable on every call and leaves the stored one untouched. It always
        /// holds one Cron trigger and one daily, weekly or monthly calendar, plus an hourly
        /// calendar in multiple mode.
        /// </summary>
        public Timetable Collect()
        {
            // Builds from the controls alone. Calling it twice gives two separate Timetable
            // objects with starts taken from the clock at each call.
            Timetable tt = new Timetable();
            Cron cron = new Cron();
            // Seconds are pinned to 0, so each matching minute fires at :00.
            cron.Second.AddPoint(0);
            tt.Triggers.Add(cron);
            // Exactly one of the daily, weekly and monthly branches runs. In daily mode, Dow and
            // Dom get no points, and Refresh reads that shape back as daily.
            if (dailyRadioButton.Checked)
            {
                DailyTimingCalendar calendar = new DailyTimingCalendar();
                // The daily interval edit is limited to 1..100, so the frequency always falls in
                // that range.
                calendar.Frequency = Convert.ToInt32(dailyIntervalEdit.Value);
                tt.Calendars.Add(calendar);
            }
            else if (weeklyRadioButton.Checked)
            {
                WeeklyTimingCalendar calendar = new WeeklyTimingCalendar();
                calendar.Frequency = Convert.ToInt32(this.weeklyIntervalEdit.Value);
                tt.Calendars.Add(calendar);
                // Day numbers match SetWeeklyChecked, where 1 is Sunday and 7 is Saturday. With no
                // box checked, Dow receives no points.
                if (weeklySundayCheckBox.Checked) cron.Dow.AddPoint(1);
                // Each checked box adds its own point, so Monday, Wednesday and Friday give Dow
                // the points 2, 4 and 6.
                if (weeklyMondayCheckBox.Checked) cron.Dow.AddPoint(2);
                if (weeklyTuesdayCheckBox.Checked) cron.Dow.AddPoint(3);
                if (weeklyWednesdayCheckBox.Checked) cron.Dow.AddPoint(4);
                if (weeklyThursdayCheckBox.Checked) cron.Dow.AddPoint(5);
                if (weeklyFridayCheckBox.Checked) cron.Dow.AddPoint(6);
                if (weeklySaturdayCheckBox.Checked) cron.Dow.AddPoint(7);
            }
            else
            {
                // Monthly mode sets Dom and leaves Dow without points. When no calendar is
                // present, Refresh tells weekly from monthly by that shape.
                MonthlyTimingCalendar calendar = new MonthlyTimingCalendar();
                calendar.Frequency = Convert.ToInt32(this.monthlyIntervalEdit.Value);
                tt.Calendars.Add(calendar);
                // The day edit is limited to 1..31.
                cron.Dom.AddPoint(Convert.ToInt32(this.monthlyDayEdit.Value));
            }
            // Both branches below replace this value.
            DateTime start = DateTimeUtility.Now;
            // The once and repeating branches differ in whether cron.Hour gets a point. That
            // difference is all RefreshTime uses to pick the mode on reload.
            if (momentOnceRadioButton.Checked)
            {
                // Once mode pins the hour and adds no hourly calendar.
                cron.Hour.AddPoint(Convert.ToInt32(momentOnceHourEdit.Value));
                cron.Minute.AddPoint(Convert.ToInt32(momentOnceMinuteEdit.Value));
                // Once mode starts today at the chosen hour and minute, which may be earlier than
                // now. For example, 02:30 gives today's date at 02:30:00.
                start =  DateTimeUtility.Now.Date
                    .AddHours(Convert.ToInt32(momentOnceHourEdit.Value))
                    .AddMinutes(Convert.ToInt32(momentOnceMinuteEdit.Value));
            }
            else
            {
                // Multiple mode leaves cron.Hour unspecified, and that is what RefreshTime reads
                // back as multiple mode. For example, every 3 hours at minute 15 gives an hourly
                // calendar with frequency 3 and cron minute 15.
                HourlyTimingCalendar calendar = new HourlyTimingCalendar();
                // The hour interval edit limits the frequency to 1..12. RefreshTime depends on
                // that range when it loads the value back.
                calendar.Frequency = Convert.ToInt32(momentMultipleHourEdit.Value);
                tt.Calendars.Add(calendar);
                cron.Minute.AddPoint(Convert.ToInt32(momentMultipleMinuteEdit.Value));
                // The start is the current hour at the chosen minute. For example, at 14:40 with
                // minute 15, the start is today at 14:15:00.
                start =  DateTimeUtility.Now.Date
                    .AddHours(DateTimeUtility.Now.Hour)
                    .AddMinutes(Convert.ToInt32(momentMultipleMinuteEdit.Value));
            }

            // Every calendar added above gets the same start. The cast throws InvalidCastException
            // for any calendar that does not derive from AbstractTimingCalendar.
            foreach (ITimingCalendar calendar in tt.Calendars)
            {
                ((AbstractTimingCalendar)calendar).Start = start;
            }
            // The result holds one Cron trigger and one or two calendars. All the calendars share
            // the start computed above.
            return tt;
        }

        /// <summary>
        /// Standard Windows Forms dispose pattern: the components container is disposed only when
        /// disposing is true and the container is not null, then the base class releases the
        /// control.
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
        /// Designer layout code. It sets the edit ranges that Refresh and RefreshTime rely on:
        /// daily and weekly intervals 1..100, monthly interval 1..12, day 1..31, repeating hour
        /// 1..12, once hour 0..23, and minutes 0..59. It wires the three frequency radios and the
        /// two moment radios to one shared handler each, and the Load event to
        /// BackupTimetableEdit_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.monthlyRadioButton = new System.Windows.Forms.RadioButton();
            this.weeklyRadioButton = new System.Windows.Forms.RadioButton();
            this.dailyRadioButton = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.frequencyGroupBox = new System.Windows.Forms.GroupBox();
            this.weeklyPanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.weeklyMondayCheckBox = new System.Windows.Forms.CheckBox();
            this.weeklyTuesdayCheckBox = new System.Windows.Forms.CheckBox();
            this.weeklyWednesdayCheckBox = new System.Windows.Forms.CheckBox();
            this.weeklyThursdayCheckBox = new System.Windows.Forms.CheckBox();
            this.weeklyFridayCheckBox = new System.Windows.Forms.CheckBox();
            this.weeklySaturdayCheckBox = new System.Windows.Forms.CheckBox();
            this.weeklySundayCheckBox = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.weeklyIntervalEdit = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.monthlyPanel = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.monthlyIntervalEdit = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.monthlyDayEdit = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.dailyPanel = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.dailyIntervalEdit = new System.Windows.Forms.NumericUpDown();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.momentMultiplePanel = new System.Windows.Forms.Panel();
            this.momentMultipleHourEdit = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.momentMultipleMinuteEdit = new System.Windows.Forms.NumericUpDown();
            this.momentOncePanel = new System.Windows.Forms.Panel();
            this.momentOnceHourEdit = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.momentOnceMinuteEdit = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.momentMultipleRadioButton = new System.Windows.Forms.RadioButton();
            this.momentOnceRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.frequencyGroupBox.SuspendLayout();
            this.weeklyPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.weeklyIntervalEdit)).BeginInit();
            this.monthlyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.monthlyIntervalEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.monthlyDayEdit)).BeginInit();
            this.dailyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dailyIntervalEdit)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.momentMultiplePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.momentMultipleHourEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.momentMultipleMinuteEdit)).BeginInit();
            this.momentOncePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.momentOnceHourEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.momentOnceMinuteEdit)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.monthlyRadioButton);
            this.groupBox1.Controls.Add(this.weeklyRadioButton);
            this.groupBox1.Controls.Add(this.dailyRadioButton);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(106, 123);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "发生频率";
            // 
            // monthlyRadioButton
            // 
            this.monthlyRadioButton.AutoSize = true;
            this.monthlyRadioButton.Location = new System.Drawing.Point(28, 88);
            this.monthlyRadioButton.Name = "monthlyRadioButton";
            this.monthlyRadioButton.Size = new System.Drawing.Size(47, 16);
            this.monthlyRadioButton.TabIndex = 2;
            this.monthlyRadioButton.TabStop = true;
            this.monthlyRadioButton.Text = "按月";
            this.monthlyRadioButton.UseVisualStyleBackColor = true;
            this.monthlyRadioButton.CheckedChanged += new System.EventHandler(this.FrequencyRadioButton_CheckedChanged);
            // 
            // weeklyRadioButton
            // 
            this.weeklyRadioButton.AutoSize = true;
            this.weeklyRadioButton.Location = new System.Drawing.Point(28, 58);
            this.weeklyRadioButton.Name = "weeklyRadioButton";
            this.weeklyRadioButton.Size = new System.Drawing.Size(47, 16);
            this.weeklyRadioButton.TabIndex = 1;
            this.weeklyRadioButton.TabStop = true;
            this.weeklyRadioButton.Text = "按周";
            this.weeklyRadioButton.UseVisualStyleBackColor = true;
            this.weeklyRadioButton.CheckedChanged += new System.EventHandler(this.FrequencyRadioButton_CheckedChanged);
            // 
            // dailyRadioButton
            // 
            this.dailyRadioButton.AutoSize = true;
            this.dailyRadioButton.Checked = true;
            this.dailyRadioButton.Location = new System.Drawing.Point(28, 28);
            this.dailyRadioButton.Name = "dailyRadioButton";
            this.dailyRadioButton.Size = new System.Drawing.Size(47, 16);
            this.dailyRadioButton.TabIndex = 0;
            this.dailyRadioButton.TabStop = true;
            this.dailyRadioButton.Text = "按天";
            this.dailyRadioButton.UseVisualStyleBackColor = true;
            this.dailyRadioButton.CheckedChanged += new System.EventHandler(this.FrequencyRadioButton_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.frequencyGroupBox);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(568, 123);
            this.panel1.TabIndex = 1;
            // 
            // frequencyGroupBox
            // 
            this.frequencyGroupBox.Controls.Add(this.monthlyPanel);
            this.frequencyGroupBox.Controls.Add(this.dailyPanel);
            this.frequencyGroupBox.Controls.Add(this.weeklyPanel);
            this.frequencyGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.frequencyGroupBox.Location = new System.Drawing.Point(106, 0);
            this.frequencyGroupBox.Name = "frequencyGroupBox";
            this.frequencyGroupBox.Size = new System.Drawing.Size(462, 123);
            this.frequencyGroupBox.TabIndex = 1;
            this.frequencyGroupBox.TabStop = false;
            this.frequencyGroupBox.Text = "按天";
            // 
            // weeklyPanel
            // 
            this.weeklyPanel.Controls.Add(this.label3);
            this.weeklyPanel.Controls.Add(this.weeklyIntervalEdit);
            this.weeklyPanel.Controls.Add(this.label4);
            this.weeklyPanel.Controls.Add(this.flowLayoutPanel1);
            this.weeklyPanel.Location = new System.Drawing.Point(10, 20);
            this.weeklyPanel.Name = "weeklyPanel";
            this.weeklyPanel.Size = new System.Drawing.Size(446, 98);
            this.weeklyPanel.TabIndex = 3;
            this.weeklyPanel.Visible = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.weeklyMondayCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.weeklyTuesdayCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.weeklyWednesdayCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.weeklyThursdayCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.weeklyFridayCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.weeklySaturdayCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.weeklySundayCheckBox);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 45);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(45, 0, 0, 0);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(446, 53);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // weeklyMondayCheckBox
            // 
            this.weeklyMondayCheckBox.AutoSize = true;
            this.weeklyMondayCheckBox.Location = new System.Drawing.Point(48, 3);
            this.weeklyMondayCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 6);
            this.weeklyMondayCheckBox.Name = "weeklyMondayCheckBox";
            this.weeklyMondayCheckBox.Size = new System.Drawing.Size(60, 16);
            this.weeklyMondayCheckBox.TabIndex = 0;
            this.weeklyMondayCheckBox.Text = "星期一";
            this.weeklyMondayCheckBox.UseVisualStyleBackColor = true;
            // 
            // weeklyTuesdayCheckBox
            // 
            this.weeklyTuesdayCheckBox.AutoSize = true;
            this.weeklyTuesdayCheckBox.Location = new System.Drawing.Point(121, 3);
            this.weeklyTuesdayCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 6);
            this.weeklyTuesdayCheckBox.Name = "weeklyTuesdayCheckBox";
            this.weeklyTuesdayCheckBox.Size = new System.Drawing.Size(60, 16);
            this.weeklyTuesdayCheckBox.TabIndex = 1;
            this.weeklyTuesdayCheckBox.Text = "星期二";
            this.weeklyTuesdayCheckBox.UseVisualStyleBackColor = true;
            // 
            // weeklyWednesdayCheckBox
            // 
            this.weeklyWednesdayCheckBox.AutoSize = true;
            this.weeklyWednesdayCheckBox.Location = new System.Drawing.Point(194, 3);
            this.weeklyWednesdayCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 6);
            this.weeklyWednesdayCheckBox.Name = "weeklyWednesdayCheckBox";
            this.weeklyWednesdayCheckBox.Size = new System.Drawing.Size(60, 16);
            this.weeklyWednesdayCheckBox.TabIndex = 2;
            this.weeklyWednesdayCheckBox.Text = "星期三";
            this.weeklyWednesdayCheckBox.UseVisualStyleBackColor = true;
            // 
            // weeklyThursdayCheckBox
            // 
            this.weeklyThursdayCheckBox.AutoSize = true;
            this.weeklyThursdayCheckBox.Location = new System.Drawing.Point(267, 3);
            this.weeklyThursdayCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 6);
            this.weeklyThursdayCheckBox.Name = "weeklyThursdayCheckBox";
            this.weeklyThursdayCheckBox.Size = new System.Drawing.Size(60, 16);
            this.weeklyThursdayCheckBox.TabIndex = 3;
            this.weeklyThursdayCheckBox.Text = "星期四";
            this.weeklyThursdayCheckBox.UseVisualStyleBackColor = true;
            // 
            // weeklyFridayCheckBox
            // 
            this.weeklyFridayCheckBox.AutoSize = true;
            this.weeklyFridayCheckBox.Location = new System.Drawing.Point(340, 3);
            this.weeklyFridayCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 6);
            this.weeklyFridayCheckBox.Name = "weeklyFridayCheckBox";
            this.weeklyFridayCheckBox.Size = new System.Drawing.Size(60, 16);
            this.weeklyFridayCheckBox.TabIndex = 4;
            this.weeklyFridayCheckBox.Text = "星期五";
            this.weeklyFridayCheckBox.UseVisualStyleBackColor = true;
            // 
            // weeklySaturdayCheckBox
            // 
            this.weeklySaturdayCheckBox.AutoSize = true;
            this.weeklySaturdayCheckBox.Location = new System.Drawing.Point(48, 28);
            this.weeklySaturdayCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 6);
            this.weeklySaturdayCheckBox.Name = "weeklySaturdayCheckBox";
            this.weeklySaturdayCheckBox.Size = new System.Drawing.Size(60, 16);
            this.weeklySaturdayCheckBox.TabIndex = 5;
            this.weeklySaturdayCheckBox.Text = "星期六";
            this.weeklySaturdayCheckBox.UseVisualStyleBackColor = true;
            // 
            // weeklySundayCheckBox
            // 
            this.weeklySundayCheckBox.AutoSize = true;
            this.weeklySundayCheckBox.Location = new System.Drawing.Point(121, 28);
            this.weeklySundayCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 10, 6);
            this.weeklySundayCheckBox.Name = "weeklySundayCheckBox";
            this.weeklySundayCheckBox.Size = new System.Drawing.Size(60, 16);
            this.weeklySundayCheckBox.TabIndex = 6;
            this.weeklySundayCheckBox.Text = "星期日";
            this.weeklySundayCheckBox.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(104, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(17, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "周";
            // 
            // weeklyIntervalEdit
            // 
            this.weeklyIntervalEdit.Location = new System.Drawing.Point(46, 11);
            this.weeklyIntervalEdit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.weeklyIntervalEdit.Name = "weeklyIntervalEdit";
            this.weeklyIntervalEdit.Size = new System.Drawing.Size(49, 21);
            this.weeklyIntervalEdit.TabIndex = 3;
            this.weeklyIntervalEdit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(23, 15);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(17, 12);
            this.label4.TabIndex = 4;
            this.label4.Text = "每";
            // 
            // monthlyPanel
            // 
            this.monthlyPanel.Controls.Add(this.label7);
            this.monthlyPanel.Controls.Add(this.monthlyIntervalEdit);
            this.monthlyPanel.Controls.Add(this.label5);
            this.monthlyPanel.Controls.Add(this.monthlyDayEdit);
            this.monthlyPanel.Controls.Add(this.label6);
            this.monthlyPanel.Location = new System.Drawing.Point(10, 20);
            this.monthlyPanel.Name = "monthlyPanel";
            this.monthlyPanel.Size = new System.Drawing.Size(446, 48);
            this.monthlyPanel.TabIndex = 4;
            this.monthlyPanel.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(101, 15);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(53, 12);
            this.label7.TabIndex = 12;
            this.label7.Text = "个月，第";
            // 
            // monthlyIntervalEdit
            // 
            this.monthlyIntervalEdit.Location = new System.Drawing.Point(46, 11);
            this.monthlyIntervalEdit.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            this.monthlyIntervalEdit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.monthlyIntervalEdit.Name = "monthlyIntervalEdit";
            this.monthlyIntervalEdit.Size = new System.Drawing.Size(49, 21);
            this.monthlyIntervalEdit.TabIndex = 10;
            this.monthlyIntervalEdit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(23, 15);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(17, 12);
            this.label5.TabIndex = 9;
            this.label5.Text = "每";
            // 
            // monthlyDayEdit
            // 
            this.monthlyDayEdit.Location = new System.Drawing.Point(161, 11);
            this.monthlyDayEdit.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
            this.monthlyDayEdit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.monthlyDayEdit.Name = "monthlyDayEdit";
            this.monthlyDayEdit.Size = new System.Drawing.Size(49, 21);
            this.monthlyDayEdit.TabIndex = 7;
            this.monthlyDayEdit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(216, 15);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(17, 12);
            this.label6.TabIndex = 8;
            this.label6.Text = "天";
            // 
            // dailyPanel
            // 
            this.dailyPanel.Controls.Add(this.label2);
            this.dailyPanel.Controls.Add(this.label1);
            this.dailyPanel.Controls.Add(this.dailyIntervalEdit);
            this.dailyPanel.Location = new System.Drawing.Point(10, 20);
            this.dailyPanel.Name = "dailyPanel";
            this.dailyPanel.Size = new System.Drawing.Size(446, 41);
            this.dailyPanel.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(106, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "天";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(17, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "每";
            // 
            // dailyIntervalEdit
            // 
            this.dailyIntervalEdit.Location = new System.Drawing.Point(46, 11);
            this.dailyIntervalEdit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.dailyIntervalEdit.Name = "dailyIntervalEdit";
            this.dailyIntervalEdit.Size = new System.Drawing.Size(49, 21);
            this.dailyIntervalEdit.TabIndex = 0;
            this.dailyIntervalEdit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.momentMultiplePanel);
            this.groupBox3.Controls.Add(this.momentOncePanel);
            this.groupBox3.Controls.Add(this.momentMultipleRadioButton);
            this.groupBox3.Controls.Add(this.momentOnceRadioButton);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Location = new System.Drawing.Point(0, 123);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(568, 94);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "时刻";
            // 
            // momentMultiplePanel
            // 
            this.momentMultiplePanel.Controls.Add(this.momentMultipleHourEdit);
            this.momentMultiplePanel.Controls.Add(this.label10);
            this.momentMultiplePanel.Controls.Add(this.label12);
            this.momentMultiplePanel.Controls.Add(this.label11);
            this.momentMultiplePanel.Controls.Add(this.momentMultipleMinuteEdit);
            this.momentMultiplePanel.Enabled = false;
            this.momentMultiplePanel.Location = new System.Drawing.Point(117, 56);
            this.momentMultiplePanel.Name = "momentMultiplePanel";
            this.momentMultiplePanel.Size = new System.Drawing.Size(262, 27);
            this.momentMultiplePanel.TabIndex = 12;
            // 
            // momentMultipleHourEdit
            // 
            this.momentMultipleHourEdit.Location = new System.Drawing.Point(24, 3);
            this.momentMultipleHourEdit.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            this.momentMultipleHourEdit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.momentMultipleHourEdit.Name = "momentMultipleHourEdit";
            this.momentMultipleHourEdit.Size = new System.Drawing.Size(49, 21);
            this.momentMultipleHourEdit.TabIndex = 7;
            this.momentMultipleHourEdit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(4, 9);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(17, 12);
            this.label10.TabIndex = 6;
            this.label10.Text = "每";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(206, 7);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(17, 12);
            this.label12.TabIndex = 10;
            this.label12.Text = "分";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(77, 8);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(77, 12);
            this.label11.TabIndex = 8;
            this.label11.Text = "小时，发生于";
            // 
            // momentMultipleMinuteEdit
            // 
            this.momentMultipleMinuteEdit.Location = new System.Drawing.Point(158, 3);
            this.momentMultipleMinuteEdit.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            this.momentMultipleMinuteEdit.Name = "momentMultipleMinuteEdit";
            this.momentMultipleMinuteEdit.Size = new System.Drawing.Size(42, 21);
            this.momentMultipleMinuteEdit.TabIndex = 9;
            // 
            // momentOncePanel
            // 
            this.momentOncePanel.Controls.Add(this.momentOnceHourEdit);
            this.momentOncePanel.Controls.Add(this.label8);
            this.momentOncePanel.Controls.Add(this.momentOnceMinuteEdit);
            this.momentOncePanel.Controls.Add(this.label9);
            this.momentOncePanel.Location = new System.Drawing.Point(117, 22);
            this.momentOncePanel.Name = "momentOncePanel";
            this.momentOncePanel.Size = new System.Drawing.Size(262, 28);
            this.momentOncePanel.TabIndex = 11;
            // 
            // momentOnceHourEdit
            // 
            this.momentOnceHourEdit.Location = new System.Drawing.Point(8, 4);
            this.momentOnceHourEdit.Maximum = new decimal(new int[] { 23, 0, 0, 0 });
            this.momentOnceHourEdit.Name = "momentOnceHourEdit";
            this.momentOnceHourEdit.Size = new System.Drawing.Size(49, 21);
            this.momentOnceHourEdit.TabIndex = 1;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(59, 9);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(17, 12);
            this.label8.TabIndex = 2;
            this.label8.Text = "时";
            // 
            // momentOnceMinuteEdit
            // 
            this.momentOnceMinuteEdit.Location = new System.Drawing.Point(82, 4);
            this.momentOnceMinuteEdit.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            this.momentOnceMinuteEdit.Name = "momentOnceMinuteEdit";
            this.momentOnceMinuteEdit.Size = new System.Drawing.Size(42, 21);
            this.momentOnceMinuteEdit.TabIndex = 3;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(130, 8);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(17, 12);
            this.label9.TabIndex = 4;
            this.label9.Text = "分";
            // 
            // momentMultipleRadioButton
            // 
            this.momentMultipleRadioButton.AutoSize = true;
            this.momentMultipleRadioButton.Location = new System.Drawing.Point(28, 62);
            this.momentMultipleRadioButton.Name = "momentMultipleRadioButton";
            this.momentMultipleRadioButton.Size = new System.Drawing.Size(71, 16);
            this.momentMultipleRadioButton.TabIndex = 5;
            this.momentMultipleRadioButton.TabStop = true;
            this.momentMultipleRadioButton.Text = "发生周期";
            this.momentMultipleRadioButton.UseVisualStyleBackColor = true;
            this.momentMultipleRadioButton.CheckedChanged += new System.EventHandler(this.MomentRadioButton_CheckedChanged);
            // 
            // momentOnceRadioButton
            // 
            this.momentOnceRadioButton.AutoSize = true;
            this.momentOnceRadioButton.Checked = true;
            this.momentOnceRadioButton.Location = new System.Drawing.Point(28, 29);
            this.momentOnceRadioButton.Name = "momentOnceRadioButton";
            this.momentOnceRadioButton.Size = new System.Drawing.Size(83, 16);
            this.momentOnceRadioButton.TabIndex = 0;
            this.momentOnceRadioButton.TabStop = true;
            this.momentOnceRadioButton.Text = "一次发生于";
            this.momentOnceRadioButton.UseVisualStyleBackColor = true;
            this.momentOnceRadioButton.CheckedChanged += new System.EventHandler(this.MomentRadioButton_CheckedChanged);
            // 
            // BackupTimetableEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.panel1);
            this.Name = "BackupTimetableEdit";
            this.Size = new System.Drawing.Size(568, 226);
            this.Load += new System.EventHandler(this.BackupTimetableEdit_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.frequencyGroupBox.ResumeLayout(false);
            this.weeklyPanel.ResumeLayout(false);
            this.weeklyPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.weeklyIntervalEdit)).EndInit();
            this.monthlyPanel.ResumeLayout(false);
            this.monthlyPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.monthlyIntervalEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.monthlyDayEdit)).EndInit();
            this.dailyPanel.ResumeLayout(false);
            this.dailyPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dailyIntervalEdit)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.momentMultiplePanel.ResumeLayout(false);
            this.momentMultiplePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.momentMultipleHourEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.momentMultipleMinuteEdit)).EndInit();
            this.momentOncePanel.ResumeLayout(false);
            this.momentOncePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.momentOnceHourEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.momentOnceMinuteEdit)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
