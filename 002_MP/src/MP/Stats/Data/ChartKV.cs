/*
 * Two plain data holders for chart points: ChartKV pairs a text label with a number, and ChartTS
 * pairs a number with a timestamp.
 */
using System;

namespace MP.Stats.Data
{
    public class ChartKV
    {
        #region Public Properties

        /// <summary>
        /// Starts as an empty string, so the label is not null unless a caller sets it to null.
        /// </summary>
        public string label { get; set; } = "";

        public double value { get; set; }

        #endregion Public Properties
    }

    public class ChartTS
    {
        #region Public Properties

        public double Value { get; set; }

        /// <summary>
        /// Defaults to the local time at which the object is constructed.
        /// </summary>
        public DateTime TLabel { get; set; } = DateTime.Now;

        #endregion Public Properties
    }
}
