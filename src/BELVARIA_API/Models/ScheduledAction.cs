/*
 * Data record for a scheduled action, holding its timing fields, monitoring settings, an
 * ActionToInsert string, a bool Status and four free-form param strings.
 */
using System;

namespace BELVARIA_API.Models
{
    public partial class ScheduledAction
    {
        public string ScheduledAction_Id { get; set; }
        public string action { get; set; }
        public string ActionTypeId { get; set; }
        /// <summary>
        /// interval, dayofweek and numattempts are shorts, limited to -32768..32767 and 0 when
        /// unset.
        /// </summary>
        public short interval { get; set; }
        /// <summary>
        /// The only nullable date here, so it can hold null while every other value field always
        /// has one.
        /// </summary>
        public Nullable<System.DateTime> lastdatelaunch { get; set; }
        /// <summary>
        /// specificdate and timeofday are strings, so the type does not check their format.
        /// </summary>
        public string specificdate { get; set; }
        public short dayofweek { get; set; }
        public string timeofday { get; set; }
        public bool monitor { get; set; }
        public string emailmonitor { get; set; }
        public short numattempts { get; set; }
        public string ActionToInsert { get; set; }
        public bool Status { get; set; }
        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
        public string param4 { get; set; }
    }
}
