/*
 * Holds the callbacks for conference events. Each event has a public delegate field that starts as
 * null, and each matching Unmanaged delegate type has a static field.
 */
namespace ZDK_NET
{                
    public class ConferenceEventsHandler
    {
        public OnConferenceParticipantJoined OnConferenceParticipantJoined;
        public OnConferenceParticipantRemoved OnConferenceParticipantRemoved;
        public OnConferenceExtendedError OnConferenceExtendedError;
        public ConferenceEventsHandler()
        {
            OnConferenceParticipantJoined = null;
            OnConferenceParticipantRemoved = null;
            OnConferenceExtendedError = null;
        }
        /// <summary>
        /// Static, so one value per field is shared by every ConferenceEventsHandler instance
        /// rather than set per handler.
        /// </summary>
        public static OnConferenceParticipantJoinedUnmanaged OnConferenceParticipantJoinedManaged = null;
        public static OnConferenceParticipantRemovedUnmanaged OnConferenceParticipantRemovedManaged = null;
        public static OnConferenceExtendedErrorUnmanaged OnConferenceExtendedErrorManaged = null;
    }
}
