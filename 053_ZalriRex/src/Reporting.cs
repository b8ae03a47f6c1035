/*
 * Static helpers for report output, with no shared state. They look up localized strings, falling
 * back to English and then to the id itself, and format second counts as durations. They format
 * dates under a temporarily switched thread culture, map contact state ids to hex color strings,
 * and turn a comma-separated "unit,from,to" parameter into the first or last day of a date range.
 */
using System;

namespace ZalriRex {
	public class Reporting {
        public static string LanguageString(string id, string user, string language) {
            string result = null;
			// Any failure here, such as an unknown culture name or a missing resource, is
			// swallowed so the lookup can fall through to English.
			try {
				result = Rep_Language.ResourceManager.GetString(id, System.Globalization.CultureInfo.GetCultureInfo(language));
			}
			catch { }
			if (result == null) {
				try {
					result = Rep_Language.ResourceManager.GetString(id, System.Globalization.CultureInfo.GetCultureInfo("en"));
				}
				catch { }
				// As a last resort the id itself is returned, so the caller never gets null.
				if (result == null) result = id;
			}
			return result;
        }

        public static string FormatDuration(int value, string user, string language) {
			TimeSpan timeSpan = new TimeSpan(0, 0, value);
			string result = "";
			// TotalHours is used rather than Hours, so days roll into the hour count: 90000 gives
			// "25h 00m 00s", and 3725 gives "1h 02m 05s".
			if (timeSpan.TotalHours >= 1) {
				result = string.Format("{0}h {1}m {2}s", ((int) timeSpan.TotalHours).ToString(), timeSpan.Minutes.ToString("00"), timeSpan.Seconds.ToString("00"));
			}
			else if (timeSpan.Minutes > 0) {
				result = string.Format("{0}m {1}s", timeSpan.Minutes.ToString(), timeSpan.Seconds.ToString("00"));
			}
			else if (timeSpan.Seconds > 0) {
				result = string.Format("{0}s", timeSpan.Seconds.ToString());
			}
			else {
				result = "0s";
			}
			return result;
        }

        public static string FormatDuration(int value, string user, string language, string separator) {
			TimeSpan timeSpan = new TimeSpan(0, 0, value);
			string sep = separator;
			string result = "";
			if (timeSpan.TotalHours >= 1) {
				// Same branching as the unit-suffixed overload, but the parts are joined by the
				// separator: 3725 with ":" gives "1:02:05", 125 gives "2:05".
				result = string.Format("{0}" + sep + "{1}" + sep + "{2}", ((int) timeSpan.TotalHours).ToString(), timeSpan.Minutes.ToString("00"), timeSpan.Seconds.ToString("00"));
			}
			else if (timeSpan.Minutes > 0) {
				result = string.Format("{0}" + sep + "{1}", timeSpan.Minutes.ToString(), timeSpan.Seconds.ToString("00"));
			}
			else if (timeSpan.Seconds > 0) {
				result = string.Format("{0}", timeSpan.Seconds.ToString());
			}
			else {
				result = "0";
			}
			return result;
        }

        public static string FormatDateTime(DateTime dateTime, string format, string user, string language) {
			System.Globalization.CultureInfo oldCulture = null;
			try {
				try {
					// The culture is captured before switching so the finally block can put it
					// back; if GetCultureInfo throws, the current culture stays in force for
					// formatting.
					oldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
					System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(language);
				} catch { }

				try {
					return dateTime.ToString(format);
				} catch { }
				// Reached when the custom format throws, for example on an invalid pattern; the
				// culture's default format is used instead.
				try {
					return dateTime.ToString();
				} catch { }

				return "";
			}
			finally {
				try {
					if (oldCulture != null) System.Threading.Thread.CurrentThread.CurrentCulture = oldCulture;
				} catch { }
			}
        }

		public static string ContactStartColor(int id) {
			switch (id) {
				case 1:
					return "#0a87f6";
				case 2:
					return "#faf39d";
				case 3:
					return "#fa9654";
				case 4:
					return "#f84343";
				case 5:
					return "#b4e93c";
				case 7:
					return "#99d6e6";
				case 8:
					return "#a283cf";
				case 9:
					return "#e97c5f";
				// Any id without a case, including 6, gets this default, which is also the color
				// for 2.
				default:
					return "#faf39d";
			}
		}

		public static string ContactEndColor(int id) {
			switch (id) {
				case 1:
					return "#0b60ab";
				case 2:
					return "#b4b073";
				case 3:
					return "#c8743c";
				case 4:
					return "#bf5557";
				case 5:
					return "#859e46";
				case 7:
					return "#71b4c3";
				case 8:
					return "#7c6a9a";
				case 9:
					return "#d08f7e";
				default:
					return "#b4b073";
			}
		}

		public static DateTime DateParameterFrom(string parameters) {
			int weekStart = 1;
			DateTime now = DateTime.Now;
			string[] arr = parameters.Split(new char[] { ',' });
			// With fewer than three parts the current time is returned with its time of day,
			// unlike every other path, which truncates to midnight.
			if (arr.Length < 3) return DateTime.Now;
			switch(arr[0].ToLower()) {
				case "d":
					now = DateTime.Now.AddDays(Convert.ToDouble(arr[1]));
					break;

				case "w":
					now = DateTime.Now.AddDays(Convert.ToDouble(arr[1]) * 7);
					// weekStart 1 is Monday in DayOfWeek, so the date moves back to the start of
					// its week: Wednesday (3) moves by -2, and Sunday (0) moves by 1-0-7 = -6 to
					// the previous Monday.
					int dow = (int) now.DayOfWeek;
					int add = 0;
					if (dow < weekStart) add = 7;
					now = now.AddDays((double) (weekStart - dow - add));
					break;

				case "m":
					now = DateTime.Now.AddMonths(Convert.ToInt32(arr[1]));
					// "m,-1,0" gives the first day of last month.
					now = new DateTime(now.Year, now.Month, 1);
					break;

				case "y":
					now = DateTime.Now.AddYears(Convert.ToInt32(arr[1]));
					now = new DateTime(now.Year, 1, 1);
					break;

				default:
					now = DateTime.Now;
					break;
			}

			return new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
		}

		public static DateTime DateParameterTo(string parameters) {
			int weekStart = 1;
			DateTime now = DateTime.Now;
			string[] arr = parameters.Split(new char[] { ',' });
			if (arr.Length < 3) return DateTime.Now;
			switch(arr[0].ToLower()) {
				case "d":
					now = DateTime.Now.AddDays(Convert.ToDouble(arr[2]));
					break;

				case "w":
					now = DateTime.Now.AddDays(Convert.ToDouble(arr[2]) * 7);
					int dow = (int) now.DayOfWeek;
					int add = 0;
					if (dow < weekStart) add = 7;
					// Moves forward to the Sunday ending the week: Wednesday moves by 6+1-3 = 4,
					// and Sunday moves by 0.
					now = now.AddDays((double) (6 + weekStart - dow - add));
					break;

				case "m":
					now = DateTime.Now.AddMonths(Convert.ToInt32(arr[2]));
					now = new DateTime(now.Year, now.Month, 1);
					// Adds a month to the first of the month, then subtracts one day to reach that
					// month's last day: "m,0,0" in February of a leap year ends on the 29th.
					now = now.AddMonths(1);
					now = now.Subtract(new TimeSpan(1, 0, 0, 0));
					break;

				case "y":
					now = DateTime.Now.AddYears(Convert.ToInt32(arr[2]));
					// January 1 of the following year minus one day is December 31 of the target
					// year.
					now = new DateTime(now.Year + 1, 1, 1);
					now = now.Subtract(new TimeSpan(1, 0, 0, 0));
					break;

				default:
					now = DateTime.Now;
					break;
			}

			return new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
		}

        /// <summary>
        /// Matches ContactEndColor for ids 1 to 9 and adds cases for 10 and 11.
        /// </summary>
        public static string GetOutContactDarkColor(int contactstateId) {
            switch (contactstateId) {
                case 1: return "#0b60ab";
                case 2: return "#b4b073";
                case 3: return "#c8743c";
                case 4: return "#bf5557";
                case 5: return "#859e46";
                case 7: return "#71b4c3";
                case 8: return "#7c6a9a";
                case 9: return "#d08f7e";
                case 10: return "#d554f4";
                case 11: return "#61b7c7";
                default: return "#b4b073";
            }
        }

        /// <summary>
        /// Matches ContactStartColor for ids 1 to 9; id 10 returns the same value as the dark
        /// variant.
        /// </summary>
        public static string GetOutContactLightColor(int contactstateId) {
            switch (contactstateId) {
                case 1: return "#0a87f6";
                case 2: return "#faf39d";
                case 3: return "#fa9654";
                case 4: return "#f84343";
                case 5: return "#b4e93c";
                case 7: return "#99d6e6";
                case 8: return "#a283cf";
                case 9: return "#e97c5f";
                case 10: return "#d554f4";
                case 11: return "#2ccdf2";
                default: return "#faf39d";
            }
        }

        public static string GetChatContactDarkColor(int contactstateId) {
            return GetOutContactDarkColor(contactstateId);
        }

        public static string GetChatContactLightColor(int contactstateId) {
            return GetOutContactLightColor(contactstateId);
        }
    }
}
