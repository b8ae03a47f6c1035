/*
 * Turns the calendars of a group of users into fixed-length time slots, each rated by how occupied
 * it is. ScheduleItem is the read-only result for one slot. The range indexer of Schedule
 * snapshots and sorts each member's appointments under a lock on the group, derives a slot
 * capacity and a cap on total appointments from the constructor settings, then walks the range one
 * granularity step at a time, counting overlaps and mapping the ratio to a
 * ScheduleOccupationLevel.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Belnolia.Agenda
{
    public class ScheduleItem
    {
        private DateTime m_From;
        private DateTime m_To;
        private double m_OccupationRate;
        private ScheduleOccupationLevel m_OccupationLevel;
        private string m_Label;

        private ScheduleItem()
        { ; }

        internal ScheduleItem(DateTime from, DateTime to, double occupationRate, ScheduleOccupationLevel occupationLevel, string label)
        {
            m_From = from;
            m_To = to;
            m_OccupationRate = occupationRate;
            m_OccupationLevel = occupationLevel;
            m_Label = label;
        }

        public DateTime From
        {
            get { return m_From; }
        }
        public DateTime To
        {
            get { return m_To; }
        }
        public double OccupationRate
        {
            get { return m_OccupationRate; }
        }
        public ScheduleOccupationLevel OccupationLevel
        {
            get { return m_OccupationLevel; }
        }

        public string Label
        {
            get { return m_Label; }
        }
        /// <summary>
        /// Day and month of the slot start, such as 05-03; TimeName gives its 24-hour start time,
        /// such as 14:30.
        /// </summary>
        public string DayName
        {
            get { return m_From.ToString("dd-MM"); }
        }
        public string TimeName
        {
            get { return m_From.ToString("HH:mm"); }
        }
    }

    public class Schedule
    {
        protected int m_Granularity;    // in minutes
        protected Group m_Group;

        public bool Debug { get; set; }

        /// <summary>
        /// When true, overlapping appointments are counted one by one instead of once per member,
        /// and the limits below set the capacity in place of the group size; the indexer shows how
        /// 0 and negative limits are read.
        /// </summary>
        protected bool m_NoMembers;
        protected int m_MaxItems = -1;
        protected int m_MaxConcurrentItems = -1;

        protected Schedule()
        { ; }

        /// <summary>
        /// A single-user schedule: the user goes into a new group with a random name. Zero limits
        /// and false mean no total cap and a capacity equal to the member count.
        /// </summary>
        public Schedule(int granularity, User user)
            : this(granularity, user, 0, 0, false)
        { ; }

        public Schedule(int granularity, User user, int maxItems, int maxConcurrentItems, bool noMembers)
        {
            if (granularity <= 0)
            {
                throw new ArgumentException("Granularity must be at least 1");
            }
            m_Granularity = granularity;
            m_Group = new Group(Guid.NewGuid().ToString("N"));
            m_Group.Add(user);

            m_MaxItems = maxItems;
            m_MaxConcurrentItems = maxConcurrentItems;
            m_NoMembers = noMembers;
        }

        public Schedule(int granularity, Group group)
            : this(granularity, group, 0, 0, false)
        { ; }

        public Schedule(int granularity, Group group, int maxItems, int maxConcurrentItems, bool noMembers)
        {
            if (granularity <= 0)
            {
                throw new ArgumentException("Granularity must be at least 1");
            }
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            m_Granularity = granularity;
            m_Group = group;

            m_MaxItems = maxItems;
            m_MaxConcurrentItems = maxConcurrentItems;
            m_NoMembers = noMembers;
        }

        /// <summary>
        /// Orders by start time only, which lets the slot scan stop at the first appointment
        /// starting at or after the slot end.
        /// </summary>
        private class AppComparer : IComparer<IAppointment>
        {
            public int Compare(IAppointment x, IAppointment y)
            {
                return DateTime.Compare(x.StartTime, y.StartTime);
            }
        }

        /// <summary>
        /// Returns one ScheduleItem per whole granularity step from 'from' onward; a trailing part
        /// shorter than the step is dropped. With a 30-minute step, 09:00..10:45 yields the 09:00,
        /// 09:30 and 10:00 slots only.
        /// </summary>
        public ScheduleItem[] this[DateTime from, DateTime to]
        {
            get
            {
                List<ScheduleItem> result = new List<ScheduleItem>();
                IAppointment[][] items;
                int totalAppointments = 0;

                AppComparer cmp = new AppComparer();

                if (Debug)
                {
                    Trace.WriteLine(string.Format("Computing schedule from {0} to {1} ", from, to), "Agenda trace");
                }

                // take a 'snapshot' of all the appointments from all the users
                lock (m_Group)
                {
                    items = new IAppointment[m_Group.Count][];

                    for (int i = 0; i < m_Group.Count; i++)
                    {
                        // The calendar returns a new array, so sorting it leaves the user's own
                        // list in its order.
                        items[i] = m_Group[i].Calendar[from, to];
                        Array.Sort<IAppointment>(items[i], cmp);
                        foreach (IAppointment a in items[i])
                        {
                            // Dummies count toward slot occupation below but not toward this
                            // total, which covers the whole range and is compared with the
                            // maxItems cap.
                            if (!a.Dummy)
                            {
                                totalAppointments ++;
                            }
                        }
                    }
                    if (Debug)
                    {
                        Trace.WriteLine(string.Format("Schedule found {0} appointments from {1} users", totalAppointments, m_Group.Count), "Agenda trace");
                    }
                }
                DateTime start = from;
                DateTime end;
                int[] indices = new int[m_Group.Count];
                for (int i = 0; i < items.Length; i++)
                {
                    indices[i] = 0;
                }

                // targetCount is the capacity each slot is measured against; it starts as the
                // member count.
                double targetCount = items.Length;
                int maxItems = m_MaxItems;

                // Without members, capacity is m_MaxConcurrentItems when positive, else
                // m_MaxItems, and the cap is m_MaxItems as given: a negative value skips the cap
                // check, and zero makes every slot Busy because the total is never below zero.
                if (m_NoMembers)
                {
                    if (m_MaxConcurrentItems > 0)
                    {
                        targetCount = m_MaxConcurrentItems;
                    }
                    else
                    {
                        targetCount = m_MaxItems;
                    }
                    maxItems = m_MaxItems;
                    if (Debug)
                    {
                        Trace.WriteLine(string.Format("Schedule without members, MCI={0}, MI={1}, RMI={2}, TC={3}",
                            m_MaxConcurrentItems, m_MaxItems, maxItems, targetCount), "Agenda trace");
                    }
                }
                else
                {
                    // With members, a non-positive m_MaxConcurrentItems is an offset from the
                    // member count and a positive one replaces it: 5 members and -1 give a
                    // capacity of 4, while 0 keeps 5.
                    if (m_MaxConcurrentItems <= 0)
                    {
                        targetCount += m_MaxConcurrentItems;
                    }
                    else
                    {
                        targetCount = m_MaxConcurrentItems;
                    }
                    // 0 means no cap; a negative value is taken off the member count and clamped
                    // at zero, so 5 members and -2 give a cap of 3.
                    if (maxItems == 0)
                    {
                        maxItems = int.MaxValue;
                    }
                    else if (maxItems < 0)
                    {
                        maxItems = items.Length + m_MaxItems;
                        if (maxItems < 0)
                        {
                            maxItems = 0;
                        }
                    }
                    if (Debug)
                    {
                        Trace.WriteLine(string.Format("Schedule using identified members, MCI={0}, MI={1}, RMI={2}, TC={3}",
                            m_MaxConcurrentItems, m_MaxItems, maxItems, targetCount), "Agenda trace");
                    }
                }

                // locate all appointments for the current granularity period
                while ((end = start.AddMinutes(m_Granularity)) <= to)
                {
                    // An appointment occupies the slot when it starts before the slot end and ends
                    // after the slot start.
                    double conflictCount = 0;
                    string oneLabel = "";
                    // go through the list of appointments, for each user
                    for (int i = 0; i < items.Length; i++)
                    {
                        bool memberConflict = false;
                        for (int j = indices[i]; j < items[i].Length; j++)
                        {
                            if (items[i][j].StartTime >= end)
                            {
                                break;
                            }
                            if (items[i][j].EndTime > start)
                            {
                                // With members each user adds at most one however many of their
                                // appointments overlap; without members every overlapping
                                // appointment adds one.
                                if (!memberConflict || m_NoMembers)
                                {
                                    memberConflict = true;
                                    conflictCount++;
                                }
                                // The label is the first non-empty title among overlapping
                                // appointments, taken in member order and then start order.
                                if (string.IsNullOrEmpty(oneLabel))
                                {
                                    oneLabel = items[i][j].Title;
                                }
                                if (Debug)
                                {
                                    Trace.WriteLine(string.Format("Appointment from {0} to {1}, {2} {3}",
                                        items[i][j].StartTime, items[i][j].EndTime, items[i][j].Title, items[i][j].Description), "Agenda trace");
                                }
                            }
                        }
                    }
                    if (Debug)
                    {
                        Trace.WriteLine(string.Format("Schedule from {0} to {1}, BC={2}", start, end, conflictCount), "Agenda trace");
                    }
                    double rate;
                    ScheduleOccupationLevel level;
                    // Once the range holds at least maxItems real appointments, every slot is
                    // reported full whatever its own count.
                    if (maxItems >= 0 && totalAppointments >= maxItems)
                    {
                        rate = 100;
                        level = ScheduleOccupationLevel.Busy;
                    }
                    else
                    {
                        // A negative capacity reads as 0% and a zero one as 100%. Otherwise, with
                        // a capacity of 4: one overlap gives 25 (Light), two give 50 (Medium),
                        // three give 75 (Heavy), four or more give 100 or above (Busy).
                        rate = targetCount < 0 ? 0 : targetCount == 0 ? 100 : (conflictCount / targetCount) * 100.0;
                        if (rate == 0)
                        {
                            level = ScheduleOccupationLevel.Free;
                        }
                        else if (rate < 35)
                        {
                            level = ScheduleOccupationLevel.Light;
                        }
                        else if (rate < 70)
                        {
                            level = ScheduleOccupationLevel.Medium;
                        }
                        else if (rate < 100)
                        {
                            level = ScheduleOccupationLevel.Heavy;
                        }
                        else
                        {
                            level = ScheduleOccupationLevel.Busy;
                        }
                    }
                    result.Add(new ScheduleItem(start, end, rate, level, oneLabel));
                    start = end;
                }

                return result.ToArray();
            }
        }
    }
}
