/*
 * Groups constant identifiers in nested static classes: one service id string for each of three
 * services, trigger names that start with "@@", and a key builder for Admin data. Every member is
 * a public static string that is not readonly, so any code can reassign it.
 */
namespace Belnolia.DispatcherWellKnown
{
    #region Services

    public static class Service
    {

        #region WellKnown

        public static class WellKnown
        {

            public static class Admin
            {
               
                public static string ServiceId = "27e5793302804e6b11fb465b089a153b";

                public static class Triggers
                {
                    public static string DataUpdated = "@@DataUpdated";
                    public static string UpdateData = "@@UpdateData";
                }

                public class Data
                {
                    public static string GetDataKey(string userId, string format)
                    {
                        return DataKeyPrefix + userId + format;
                    }

                    public static string DataKeyPrefix = "@@Data_";

                }
            } 

            public class Sip
            {

                public Sip()
                {

                }

                public static string ServiceId = "990ec306d792486190f18e9d08735b4c";
                public class Execute
                {
                    public Execute()
                    {

                    }
                    public static string GetContactId = "@@GetContactId";
                }
            }

            public static class TranscriptionHandler
            {
                public static string ServiceId = "5c0e6a8f3b2d4f7e9a1c8d6b4e2f0a13";
            }

        }

        #endregion

    }

    #endregion 

}
