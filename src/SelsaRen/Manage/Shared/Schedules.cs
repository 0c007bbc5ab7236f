using System;
using System.Runtime.Serialization;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// When a job runs.
    /// </summary>
    [DataContract]
    [KnownType(typeof(OneTimeSchedule))]
    [KnownType(typeof(DailySchedule))]
    [KnownType(typeof(WeeklySchedule))]
    [KnownType(typeof(MonthlySchedule))]
    public abstract class ScheduleInfo
    {
        /// <summary>
        /// One line that tells the schedule, as the jobs table prints it.
        /// </summary>
        public abstract string Description { get; }
    }

    [DataContract]
    public class OneTimeSchedule : ScheduleInfo
    {
        public OneTimeSchedule(DateTime runAt)
        {
            RunAt = runAt;
        }

        [DataMember]
        public DateTime RunAt { get; set; }

        public override string Description
        {
            get { return string.Format("Once on {0:yyyy-MM-dd HH:mm:ss}", RunAt); }
        }
    }

    /// <summary>
    /// A schedule that repeats every Every days, weeks or months, on the days its kind picks.
    /// </summary>
    [DataContract]
    public abstract class RecurringSchedule : ScheduleInfo
    {
        protected RecurringSchedule(int every, DailyOccurance occurance, Duration duration)
        {
            Every = every;
            Occurance = occurance;
            Duration = duration;
        }

        [DataMember]
        public int Every { get; set; }

        [DataMember]
        public DailyOccurance Occurance { get; set; }

        [DataMember]
        public Duration Duration { get; set; }

        /// <summary>
        /// The days the schedule runs on, such as "2 week(s) on Monday".
        /// </summary>
        protected abstract string Days { get; }

        public override string Description
        {
            get { return string.Format("Every {0}, {1}, {2}", Days, Occurance.Description, Duration.Description); }
        }
    }

    [DataContract]
    public class DailySchedule : RecurringSchedule
    {
        public DailySchedule(int every, DailyOccurance occurance, Duration duration)
            : base(every, occurance, duration)
        {
        }

        protected override string Days
        {
            get { return string.Format("{0} day(s)", Every); }
        }
    }

    [DataContract]
    public class WeeklySchedule : RecurringSchedule
    {
        public WeeklySchedule(int every, WeekDay weekDays, DailyOccurance occurance, Duration duration)
            : base(every, occurance, duration)
        {
            WeekDays = weekDays;
        }

        [DataMember]
        public WeekDay WeekDays { get; set; }

        protected override string Days
        {
            get { return string.Format("{0} week(s) on {1}", Every, WeekDays); }
        }
    }

    /// <summary>
    /// Runs on a day of the month, or on a week day of a segment of the month such as the first
    /// Monday.
    /// </summary>
    [DataContract]
    public class MonthlySchedule : RecurringSchedule
    {
        public MonthlySchedule(int onDay, int every, DailyOccurance occurance, Duration duration)
            : base(every, occurance, duration)
        {
            OnDay = onDay;
        }

        public MonthlySchedule(MonthlySegment segment, WeekDay weekDay, int every, DailyOccurance occurance, Duration duration)
            : base(every, occurance, duration)
        {
            Segment = segment;
            WeekDay = weekDay;
        }

        /// <summary>
        /// Day of the month; 0 when the segment and week day pick the day.
        /// </summary>
        [DataMember]
        public int OnDay { get; set; }

        [DataMember]
        public MonthlySegment Segment { get; set; }

        [DataMember]
        public WeekDay WeekDay { get; set; }

        protected override string Days
        {
            get
            {
                return OnDay > 0 ?
                    string.Format("{0} month(s) on day {1}", Every, OnDay) :
                    string.Format("{0} month(s) on the {1} {2}", Every, Segment, WeekDay);
            }
        }
    }

    /// <summary>
    /// When a scheduled day runs the job: once at a time, or every interval between a start and
    /// an end time.
    /// </summary>
    [DataContract]
    public class DailyOccurance
    {
        public DailyOccurance(Time onceAt)
        {
            OnceAt = onceAt;
        }

        public DailyOccurance(Time every, Time startTime, Time endTime)
        {
            Every = every;
            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// The time of the only run; null when the job repeats during the day.
        /// </summary>
        [DataMember]
        public Time OnceAt { get; set; }

        [DataMember]
        public Time Every { get; set; }

        [DataMember]
        public Time StartTime { get; set; }

        [DataMember]
        public Time EndTime { get; set; }

        public string Description
        {
            get
            {
                return OnceAt != null ?
                    string.Format("once at {0}", OnceAt) :
                    string.Format("every {0} from {1} to {2}", Every, StartTime, EndTime);
            }
        }
    }

    /// <summary>
    /// A time of day.
    /// </summary>
    [DataContract]
    public class Time
    {
        public Time(int hours, int minutes, int seconds)
        {
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
        }

        [DataMember]
        public int Hours { get; set; }

        [DataMember]
        public int Minutes { get; set; }

        [DataMember]
        public int Seconds { get; set; }

        public override string ToString()
        {
            return string.Format("{0:00}:{1:00}:{2:00}", Hours, Minutes, Seconds);
        }
    }

    /// <summary>
    /// The dates between which a schedule runs; no end date runs it for ever.
    /// </summary>
    [DataContract]
    public class Duration
    {
        public Duration(DateTime startDate, DateTime? endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime? EndDate { get; set; }

        public string Description
        {
            get
            {
                return EndDate.HasValue ?
                    string.Format("from {0:yyyy-MM-dd} to {1:yyyy-MM-dd}", StartDate, EndDate.Value) :
                    string.Format("from {0:yyyy-MM-dd}", StartDate);
            }
        }
    }
}
