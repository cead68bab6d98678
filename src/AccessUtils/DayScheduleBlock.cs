using System;
using System.Collections.Generic;

namespace AccessUtils
{
    /// <summary>
    /// One period of a day in which access is allowed
    /// </summary>
    public class DayScheduleBlock
    {
        public DateTime StartHour { get; set; }
        public DateTime StopHour { get; set; }
    }

    /// <summary>
    /// The periods of one day
    /// </summary>
    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }
}
