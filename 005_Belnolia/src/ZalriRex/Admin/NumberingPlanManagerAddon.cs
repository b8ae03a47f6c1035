/*
 * Keeps an in-memory numbering plan in which the zones, number types and candidate numbers are
 * fixed in code. The only changing state is a per-user list of reservations. ListNumbers reads
 * that list to hide reserved numbers, ReserveNumbers adds to it, and ClearReservations empties it.
 * AssignNumbers and UnassignNumbers leave it untouched. Initialize stores the domain shown in
 * trace messages, so calling it first keeps those messages complete.
 */
using System;
using System.Collections.Generic;

namespace ZalriRex.Admin
{
    internal class NumberingPlanManagerAddon : INumberingPlanManager
    {
        public event EventHandler<string> Trace;
        /// <summary>
        /// Keyed by user. Each entry pairs a number with the carrier it was reserved under, so one
        /// number may be held separately under different carriers.
        /// </summary>
        private Dictionary<string, List<(string number, string carrier)>> m_Reservations = new Dictionary<string, List<(string number, string carrier)>>();
        /// <summary>
        /// Set by Initialize and read only when building Trace messages; until then it adds nothing
        /// to them.
        /// </summary>
        private string m_domain;

        public void Initialize(string domain)
        {
            m_domain = domain;
        }

        /// <summary>
        /// Every carrier is reported active, whatever is passed.
        /// </summary>
        public bool IsActive(string carrier)
        {
            return true;
        }

        public IEnumerable<string> ListGeographicalZones(string user, string carrier)
        {
            return new string[] { "Belgium", "France" };
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other zone, including null, gets Geographic
        /// and NationalService but never Mobile.
        /// </summary>
        public NumberingPlanManagerNumberType ListAvailableNumberTypes(string user, string carrier, string geographicalZone)
        {
            if ("Belgium".Equals(geographicalZone))
            {
                return NumberingPlanManagerNumberType.Geographic | NumberingPlanManagerNumberType.Mobile | NumberingPlanManagerNumberType.NationalService;  // support for 080
            }
            else
            {
                return NumberingPlanManagerNumberType.Geographic | NumberingPlanManagerNumberType.NationalService;
            }
        }

        /// <summary>
        /// Builds the candidates from the zone and each requested flag, then drops any number that
        /// any user holds for this carrier. For example, Belgium with Mobile|Geographic gives
        /// 0495123456, 0645123456 and 0105123456 before filtering.
        /// </summary>
        public IEnumerable<string> ListNumbers(string user, string carrier, string geographicalZone, NumberingPlanManagerNumberType destinationTypes)
        {
            var numbers = new List<string>();
            if ("Belgium".Equals(geographicalZone))
            {
                // The flags are tested one by one, so combined flags add their numbers in the
                // order NationalService, Mobile, Geographic.
                if ((destinationTypes & NumberingPlanManagerNumberType.NationalService) == NumberingPlanManagerNumberType.NationalService)
                {
                    numbers.Add("080012345");
                    numbers.Add("078123456");
                    numbers.Add("070123456");
                    numbers.Add("090123456");
                }
                if ((destinationTypes & NumberingPlanManagerNumberType.Mobile) == NumberingPlanManagerNumberType.Mobile)
                {
                    numbers.Add("0495123456");
                }
                if ((destinationTypes & NumberingPlanManagerNumberType.Geographic) == NumberingPlanManagerNumberType.Geographic)
                {
                    numbers.Add("0645123456");
                    numbers.Add("0105123456");
                }
            }
            else
            {
                // There is no Mobile branch here, so a Mobile flag for a non-Belgium zone adds
                // nothing.
                if ((destinationTypes & NumberingPlanManagerNumberType.NationalService) == NumberingPlanManagerNumberType.NationalService)
                {
                    numbers.Add("0800123456");
                    numbers.Add("0806123456");
                    numbers.Add("0825123456");
                }
                if ((destinationTypes & NumberingPlanManagerNumberType.Geographic) == NumberingPlanManagerNumberType.Geographic)
                {
                    numbers.Add("0122334455");
                    numbers.Add("0122334456");
                    numbers.Add("0122334457");
                    numbers.Add("0122334458");
                }
            }
            var result = new List<string>();
            foreach (var number in numbers)
            {
                bool isAvailable = true;
                // A reservation made by another user still hides the number. Both loops stop at
                // the first match.
                foreach (var userReservation in m_Reservations.Keys)
                {
                    foreach (var item in m_Reservations[userReservation])
                    {
                        if (item.carrier == carrier && item.number == number)
                        {
                            isAvailable = false;
                            break;
                        }
                    }
                    if (!isAvailable)
                        break;
                }
                if (isAvailable)
                    result.Add(number);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Adds each number this user has not yet reserved for this carrier, then returns all of
        /// the user's reservations for that carrier. Reserving A and later B therefore returns A
        /// then B. Reservations held by other users are not checked.
        /// </summary>
        public IEnumerable<string> ReserveNumbers(string user, string carrier, IEnumerable<string> numbers)
        {
            // The numbers sequence is enumerated here and again in the loop below.
            Trace?.Invoke(this, "Reserving numbers " + String.Join(", ", numbers) + " in context " + m_domain + " - " + carrier + " for user " + user);
            if (!m_Reservations.ContainsKey(user))
                m_Reservations[user] = new List<(string number, string carrier)>();
            foreach (var number in numbers)
            {
                bool alreadyExists = false;
                foreach (var item in m_Reservations[user])
                {
                    if (item.number == number && item.carrier == carrier)
                    {
                        alreadyExists = true;
                        break;
                    }
                }
                if (!alreadyExists)
                    m_Reservations[user].Add((number, carrier));
            }
            var result = new List<string>();
            foreach (var item in m_Reservations[user])
            {
                if (item.carrier == carrier)
                {
                    result.Add(item.number);
                }
            }
            return result;
        }

        /// <summary>
        /// A null user removes every reservation and returns them all. An unknown user gets null.
        /// Otherwise the user's list is removed and returned.
        /// </summary>
        public IEnumerable<(string, string)> ClearReservations(string user)
        {
            if (user == null)
            {
                var allReservations = new List<(string number, string carrier)>();
                foreach (var update in m_Reservations.Keys)
                {
                    allReservations.AddRange(m_Reservations[update]);
                }
                m_Reservations.Clear();
                return allReservations;
            }
            if (!m_Reservations.ContainsKey(user))
                return null;
            var reservations = m_Reservations[user];
            m_Reservations.Remove(user);
            return reservations;
        }
        /// <summary>
        /// Reservations are not consulted or changed. Each number is paired with a new GUID in "N"
        /// format, 32 hex digits with no hyphens.
        /// </summary>
        public IEnumerable<(string, string)> AssignNumbers(string user, string carrier, IEnumerable<string> numbers)
        {
            Trace?.Invoke(this, "Assigning numbers " + String.Join(", ", numbers) + " in context " + m_domain + " - " + carrier);
            var result = new List<(string number, string carrier)>();
            foreach (var number in numbers)
            {
                result.Add((number, Guid.NewGuid().ToString("N")));
            }
            return result;
        }
        /// <summary>
        /// Returns the given pairs unchanged and changes no state.
        /// </summary>
        public IEnumerable<(string, string)> UnassignNumbers(string user, string carrier, IEnumerable<(string, string)> numbers)
        {
            return numbers;
        }
    }
}
