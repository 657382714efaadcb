/*
 * Holds the filter that the statistics queries use and builds default filters whose end time is
 * rounded down to a minute step. Every Init overload goes through Init(int, int), and equality and
 * hashing cover the same six properties.
 */
using System;

namespace MP.Stats.Data
{
    /// <summary>
    /// Named ranges for SelectData.Init: anno is one year back.
    /// </summary>
    public enum DateRanges
    {
        anno
    }

    /// <summary>
    /// The property defaults are taken when the object is built and are not rounded: DateEnd is one
    /// minute ahead of now and DateStart is seven days back.
    /// </summary>
    public class SelectData
    {
        #region Public Properties

        public string CodArticolo { get; set; } = "*";

        public DateTime DateEnd { get; set; } = DateTime.Now.AddMinutes(1);

        public DateTime DateStart { get; set; } = DateTime.Now.AddDays(-7);

        public string IdxMacchina { get; set; } = "*";

        public int IdxOdl { get; set; } = -999;

        public string KeyRichiesta { get; set; } = "*";

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Rounds the time of day down to a multiple of minRound minutes. At 10:37 with minRound 5:
        /// 637 / 5 = 127.4, truncated to 127, times 5 = 635, so DateEnd is today at 10:35 and
        /// DateStart is numDayPrev days earlier.
        /// </summary>
        public static SelectData Init(int minRound, int numDayPrev)
        {
            TimeSpan pTimeB = DateTime.Now.Subtract(DateTime.Today);
            int minsRoundB = (int)(pTimeB.TotalMinutes / minRound) * minRound;
            DateTime DateEnd = DateTime.Today.AddMinutes(minsRoundB);
            DateTime DateStart = DateEnd.AddDays(-numDayPrev);
            SelectData filtAdv = new SelectData()
            {
                DateEnd = DateEnd,
                DateStart = DateStart,
            };
            return filtAdv;
        }

        /// <summary>
        /// The filter the pages reset to: five-minute rounding, the last seven days.
        /// </summary>
        public static SelectData Init()
        {
            return Init(5, 7);
        }

        /// <summary>
        /// Same rounding as Init(int, int), with the start one named range before the end.
        /// </summary>
        public static SelectData Init(int minRound, DateRanges range)
        {
            // A zero-day span makes DateStart equal DateEnd, and then DateStart moves back one
            // year.
            SelectData filtAdv = Init(minRound, 0);
            filtAdv.DateStart = filtAdv.DateEnd.AddYears(-1);
            return filtAdv;
        }

        public static bool operator ==(SelectData? left, SelectData? right)
        {
            // A null left side equals only a null right side; otherwise Equals decides, and it
            // returns false for a null right.
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(SelectData? left, SelectData? right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Compares the DateTime values to the tick, so two filters with the same cache key can
        /// still be unequal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            SelectData? item = obj as SelectData;
            if (item is null)
            {
                return false;
            }
            if (this.CodArticolo != item.CodArticolo)
            {
                return false;
            }
            if (this.DateEnd != item.DateEnd)
            {
                return false;
            }
            if (this.DateStart != item.DateStart)
            {
                return false;
            }
            if (this.IdxMacchina != item.IdxMacchina)
            {
                return false;
            }
            if (this.IdxOdl != item.IdxOdl)
            {
                return false;
            }
            if (this.KeyRichiesta != item.KeyRichiesta)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes the same six properties that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(CodArticolo, DateEnd, DateStart, IdxMacchina, IdxOdl, KeyRichiesta);
        }

        #endregion Public Methods
    }
}
