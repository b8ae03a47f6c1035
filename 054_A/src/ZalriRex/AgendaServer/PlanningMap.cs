/*
 * Splits one calendar day into consecutive time ranges, each flagged working or not, using a
 * weekly planning whose spans are minute offsets from Monday 00:00. The constructor first resolves
 * special-day overrides. It then walks the spans in order, carrying forward the open/closed state
 * of the previous span. IsWorking scans the finished list.
 */
using ZalriRex.Admin;
using System;
using System.Collections.Generic;

namespace ZalriRex.AgendaServer
{
    public class PlanningMap : List<PlanningMapItem>
    {
        /// <summary>
        /// Midnight of the mapped day; every item boundary is a minute offset from it.
        /// </summary>
        DateTime Day;

        public PlanningMap(Planning planning, DateTime day)
        {
            Day = day.Date;
            // A null result means a special day with no planning applied, or overrides nested past
            // the depth limit; both give a single item flagged false for the whole day.
            Planning realPlanning = GetSpecialPlanning(planning, Day, 0);
            if (realPlanning == null)
            {
                this.Add(new PlanningMapItem(Day, Day.AddDays(1), false));
                return;
            }

            if (realPlanning.PlanningTimeSpans.Count == 0)
            {
                this.Add(new PlanningMapItem(Day, Day.AddDays(1), false));
                return;
            }
            // The state before the day's first span comes from the last span in the list, the one
            // still in force when the week wraps around.
            bool state = realPlanning.PlanningTimeSpans[realPlanning.PlanningTimeSpans.Count - 1].Closed;

            int dayPos = DayOfWeekToWeekday2(Day.DayOfWeek);
            int begin = 0;
            foreach (PlanningTimeSpan ts in realPlanning.PlanningTimeSpans)
            {
                // Example: StartTime 3360 gives dayIndex 2 (Wednesday) and time 480 (08:00).
                int dayIndex = ts.StartTime / (24 * 60);
                int time = ts.StartTime - dayIndex * (24 * 60);
                if (dayIndex == dayPos)
                {
                    // same day -> ok
                    if (time > begin)
                    {
                        // Each item gets the negated state of the previous span. For example,
                        // spans Wed 08:00 open and Wed 17:00 closed give 00:00-08:00 false,
                        // 08:00-17:00 true, then 17:00-midnight false. A span at exactly begin
                        // adds no item but still changes the state.
                        Add(new PlanningMapItem(Day.AddMinutes(begin), Day.AddMinutes(time), !state));
                        begin = time;
                    }

                }
                else
                {
                    // Spans are expected in ascending StartTime, so the first span of a later day
                    // ends the walk.
                    if (dayIndex > dayPos)
                    {
                        // non empty items -> end of day...
                        break;
                    }
                    // Spans of earlier days only carry their state forward.
                    begin = 0; // empty and other day -> -> new day begin
                }
                state = ts.Closed;
            }
            if (begin < 24 * 60)
                Add(new PlanningMapItem(Day.AddMinutes(begin), Day.AddDays(1), !state));

        }

        /// <summary>
        /// Maps Monday to 0 through Sunday to 6, matching dayIndex in the constructor; values
        /// outside the enum give -1.
        /// </summary>
        public static int DayOfWeekToWeekday2(DayOfWeek dayOfWeek)
        {
            int iDayOfWeek = -1;
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    iDayOfWeek = 6;
                    break;
                case DayOfWeek.Monday:
                    iDayOfWeek = 0;
                    break;
                case DayOfWeek.Tuesday:
                    iDayOfWeek = 1;
                    break;
                case DayOfWeek.Wednesday:
                    iDayOfWeek = 2;
                    break;
                case DayOfWeek.Thursday:
                    iDayOfWeek = 3;
                    break;
                case DayOfWeek.Friday:
                    iDayOfWeek = 4;
                    break;
                case DayOfWeek.Saturday:
                    iDayOfWeek = 5;
                    break;
            }
            return iDayOfWeek;
        }

        /// <summary>
        /// The first special day whose Year, Month and Day each match or are 0 redirects to its own
        /// planning, which is checked again the same way. Depth beyond 10 returns null, which ends
        /// cycles of redirects.
        /// </summary>
        private static Planning GetSpecialPlanning(Planning planning, DateTime day, int depth)
        {
            if (depth > 10)
                return null;
            foreach (SpecialDay special in planning.SpecialDays)
            {
                if ((special.Year == day.Year || special.Year == 0) && (special.Month == day.Month || special.Month == 0) && (special.Day == day.Day || special.Day == 0))
                {
                    if (special.PlanningObjToApply == null)
                        return null;
                    return GetSpecialPlanning(special.PlanningObjToApply, day, depth + 1);
                }
            }
            return planning;
        }


        /// <summary>
        /// goes trougth map and returns if working
        /// if not working returns false
        /// if end of planning found returns false
        /// </summary>
        public bool IsWorking(DateTime from, DateTime to)
        {
            // Skips items ending at or before from, then requires every item starting before to to
            // be working.
            int i = 0;
            while (i < Count && this[i].To <= from) i++; // goto start time
            while (i < Count && this[i].From < to) // goto end time
            {
                if (!this[i].Working) // not working
                    return false;
                i++;
            }
            // Returns true only when an item still follows the range, so a range reaching past the
            // last item's start returns false; an empty map also returns false.
            if (i < Count)
                return true;
            return false;
        }
    }
}
