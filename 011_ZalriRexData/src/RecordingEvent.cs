/*
 * Serializable event payload classes that all derive from Events, each carrying identifiers or
 * text about recordings, transcriptions or state-machine dispatching. Every value sits in a
 * private field behind a plain get/set property, with no validation and no call order required.
 * Only TranscriptionCompletedEvent adds behaviour: it overrides DetailedInfo to build a one-line
 * summary of its own property values through reflection.
 */
using ZalriRex.Data;
using System;
using System.Collections.Generic;

namespace ZalriRex.Data
{

    [System.Serializable]
    public class RecordingEvent : Events
    {
        private int m_Type;
        private string m_UserId;
        private string m_ContactId;
        private string m_RecordingId;

        public string UserId { get => m_UserId; set => m_UserId = value; }
        public string ContactId { get => m_ContactId; set => m_ContactId = value; }
        public string RecordingId { get => m_RecordingId; set => m_RecordingId = value; }
        /// <summary>
        /// Type is an int stored as given, so any integer is accepted, unlike the string
        /// identifiers beside it.
        /// </summary>
        public int Type { get => m_Type; set => m_Type = value; }
    }

    [System.Serializable]
    public class TranscriptionStartedEvent : Events
    {
        private string m_Id;
        private string m_Requestor;
        private string m_ContactId;
        private string m_RecordingId;
        private string m_RuleSet;

        public string Requestor
        {
            get => m_Requestor;
            set => m_Requestor = value;
        }

        public string Id
        {
            get => m_Id;
            set => m_Id = value;
        }

        public string ContactId
        {
            get => m_ContactId;
            set => m_ContactId = value;
        }

        public string RecordingId
        {
            get => m_RecordingId;
            set => m_RecordingId = value;
        }

        public string RuleSet
        {
            get => m_RuleSet;
            set => m_RuleSet = value;
        }
    }

    [System.Serializable]
    public class TranscriptionFailedEvent : Events
    {
        private string m_Id;
        private string m_Message;

        public string Id
        {
            get => m_Id;
            set => m_Id = value;
        }

        public string Message
        {
            get => m_Message;
            set => m_Message = value;
        }
    }

    [System.Serializable]
    public class TranscriptionCompletedEvent : Events
    {
        private string m_Id;
        private string m_Transcription;
        private string m_TranscriptionDetails;
        private string m_TranscriptionScore;
        private string m_TranscriptionFollowUp;
        private string m_TranscriptionSummary;
        private string m_TranscriptionTags;

        public string Id
        {
            get => m_Id;
            set => m_Id = value;
        }

        public string Transcription
        {
            get => m_Transcription;
            set => m_Transcription = value;
        }

        public string TranscriptionDetails
        {
            get => m_TranscriptionDetails;
            set => m_TranscriptionDetails = value;
        }

        /// <summary>
        /// The score is held as a string, so no numeric range or format is enforced here.
        /// </summary>
        public string TranscriptionScore
        {
            get => m_TranscriptionScore;
            set => m_TranscriptionScore = value;
        }

        public string TranscriptionFollowUp
        {
            get => m_TranscriptionFollowUp;
            set => m_TranscriptionFollowUp = value;
        }
        public string TranscriptionSummary
        {
            get => m_TranscriptionSummary;
            set => m_TranscriptionSummary = value;
        }
        public string TranscriptionTags
        {
            get => m_TranscriptionTags;
            set => m_TranscriptionTags = value;
        }

        /// <summary>
        /// Builds the summary by reflecting over every public instance property, including any
        /// public ones inherited from Events, and formatting each kept property as "Name: value".
        /// </summary>
        public override string DetailedInfo()
        {
            Type t = this.GetType();
            List<String> ls = new List<string>();

            foreach (System.Reflection.PropertyInfo pi in t.GetProperties(System.Reflection.BindingFlags.Public |
                                                                        System.Reflection.BindingFlags.Instance |
                                                                        System.Reflection.BindingFlags.GetProperty))
            {
                // The three names are matched as literal strings, so renaming one of these
                // properties would silently bring it back into the summary; a null value formats
                // as an empty string, giving "Name: ".
                if(pi.Name != "TranscriptionDetails" && pi.Name != "Transcription" && pi.Name != "TranscriptionSummary")
                    ls.Add(String.Format("{0}: {1}", pi.Name, pi.GetValue(this)));
            }
            // For example, Id "a" and TranscriptionScore "5" yield "Id: a;TranscriptionScore:
            // 5;…", in whatever order GetProperties returns, which .NET does not guarantee to be
            // declaration order.
            return string.Join(";", ls);

        }

    }

    [System.Serializable]
    public class StateMachineReset : Events
    {
        /// <summary>
        /// Target is an auto-property with no default, so it stays null unless set.
        /// </summary>
        public string Target { get; set; }
    }

    [System.Serializable]
    public class StateMachineSendDispatcher : Events
    {
        /// <summary>
        /// Item and Type are stored independently; setting one never changes or checks the other.
        /// </summary>
        private DispatcherRefreshItem _Item;
        private DispatcherRefreshType _Type;

        public DispatcherRefreshItem Item
        {
            get
            {
                return this._Item;
            }

            set
            {
                this._Item = value;
            }
        }

        public DispatcherRefreshType Type
        {
            get
            {
                return this._Type;
            }

            set
            {
                this._Type = value;
            }
        }
    }

    /// <summary>
    /// The body is empty, so an instance carries only what Events provides, and its class alone
    /// sets it apart from other events.
    /// </summary>
    [System.Serializable]
    public class StateMachineDispatchSupValues : Events
    {
    }
}
