// Stand-in for the maker's platform library (Drarador.dll); not this product's code.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Drarador.Data.Timing
{
    /// <summary>
    /// 时间表：触发器（Cron）与日历。可二进制与 XML 序列化。
    /// </summary>
    [Serializable]
    public sealed class Timetable
    {
        private readonly List<Cron> triggers = new List<Cron>();
        private readonly TimingCalendarCollection calendars = new TimingCalendarCollection();

        public List<Cron> Triggers
        {
            get { return this.triggers; }
        }

        public TimingCalendarCollection Calendars
        {
            get { return this.calendars; }
        }

        /// <summary>
        /// 指定的时刻是否到期：某个触发器的每个字段都匹配（未指定的字段匹配一切），
        /// 并且每个日历的频率（自其起始时间计数）都成立。
        /// </summary>
        public bool IsDue(DateTime time)
        {
            bool triggered = false;
            foreach (Cron cron in this.triggers)
            {
                if (cron.Matches(time))
                {
                    triggered = true;
                    break;
                }
            }
            if (!triggered)
            {
                return false;
            }
            foreach (ITimingCalendar calendar in this.calendars)
            {
                if (!calendar.Includes(time))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Cron 触发器。星期：1 = 星期日 …… 7 = 星期六。
    /// </summary>
    [Serializable]
    public sealed class Cron
    {
        private readonly CronField second = new CronField();
        private readonly CronField minute = new CronField();
        private readonly CronField hour = new CronField();
        private readonly CronField dom = new CronField();
        private readonly CronField dow = new CronField();

        public CronField Second
        {
            get { return this.second; }
        }

        public CronField Minute
        {
            get { return this.minute; }
        }

        public CronField Hour
        {
            get { return this.hour; }
        }

        public CronField Dom
        {
            get { return this.dom; }
        }

        public CronField Dow
        {
            get { return this.dow; }
        }

        public bool Matches(DateTime time)
        {
            return this.second.Matches(time.Second)
                && this.minute.Matches(time.Minute)
                && this.hour.Matches(time.Hour)
                && this.dom.Matches(time.Day)
                && this.dow.Matches((int)time.DayOfWeek + 1);
        }
    }

    /// <summary>
    /// Cron 的一个字段：若干个闭区间；没有区间表示未指定。
    /// </summary>
    [Serializable]
    public sealed class CronField : List<CronFragment>
    {
        public bool IsUnspecified
        {
            get { return this.Count == 0; }
        }

        public bool IsPoint
        {
            get { return this.Count == 1 && this[0].Start == this[0].End; }
        }

        public CronFragment First
        {
            get { return this[0]; }
        }

        public void AddPoint(int value)
        {
            this.Add(new CronFragment(value, value));
        }

        public bool Matches(int value)
        {
            if (this.IsUnspecified)
            {
                return true;
            }
            foreach (CronFragment fragment in this)
            {
                if (fragment.Start <= value && value <= fragment.End)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// 闭区间 [Start, End]。
    /// </summary>
    [Serializable]
    public sealed class CronFragment
    {
        public CronFragment()
        {
        }

        public CronFragment(int start, int end)
        {
            this.Start = start;
            this.End = end;
        }

        public int Start { get; set; }

        public int End { get; set; }
    }

    /// <summary>
    /// 日历：限定哪些时刻可以触发。
    /// </summary>
    public interface ITimingCalendar
    {
        bool Includes(DateTime time);
    }

    /// <summary>
    /// 自 Start 起每 Frequency 个单位（天、周、月、小时）允许一次；Start 之前不允许。
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DailyTimingCalendar))]
    [XmlInclude(typeof(WeeklyTimingCalendar))]
    [XmlInclude(typeof(MonthlyTimingCalendar))]
    [XmlInclude(typeof(HourlyTimingCalendar))]
    public abstract class AbstractTimingCalendar : ITimingCalendar
    {
        private int frequency = 1;

        public DateTime Start { get; set; }

        public int Frequency
        {
            get { return this.frequency; }
            set { this.frequency = value; }
        }

        public bool Includes(DateTime time)
        {
            long units = this.CountUnits(this.Start, time);
            return units >= 0 && units % Math.Max(this.frequency, 1) == 0;
        }

        /// <summary>
        /// 自 from 所在单位到 time 所在单位之间的单位数，time 在前时为负。
        /// </summary>
        protected abstract long CountUnits(DateTime from, DateTime time);
    }

    [Serializable]
    public sealed class DailyTimingCalendar : AbstractTimingCalendar
    {
        protected override long CountUnits(DateTime from, DateTime time)
        {
            return (long)(time.Date - from.Date).TotalDays;
        }
    }

    [Serializable]
    public sealed class WeeklyTimingCalendar : AbstractTimingCalendar
    {
        protected override long CountUnits(DateTime from, DateTime time)
        {
            return (long)Math.Floor((time.Date - from.Date).TotalDays / 7);
        }
    }

    [Serializable]
    public sealed class MonthlyTimingCalendar : AbstractTimingCalendar
    {
        protected override long CountUnits(DateTime from, DateTime time)
        {
            return (time.Year - from.Year) * 12L + time.Month - from.Month;
        }
    }

    [Serializable]
    public sealed class HourlyTimingCalendar : AbstractTimingCalendar
    {
        protected override long CountUnits(DateTime from, DateTime time)
        {
            return (long)Math.Floor((time.Date.AddHours(time.Hour) - from.Date.AddHours(from.Hour)).TotalHours);
        }
    }

    /// <summary>
    /// 日历集合。
    /// </summary>
    [Serializable]
    public sealed class TimingCalendarCollection : List<AbstractTimingCalendar>
    {
        public bool TryGet<T>(out T calendar) where T : ITimingCalendar
        {
            foreach (AbstractTimingCalendar item in this)
            {
                if (item is T)
                {
                    calendar = (T)(object)item;
                    return true;
                }
            }
            calendar = default(T);
            return false;
        }
    }
}
