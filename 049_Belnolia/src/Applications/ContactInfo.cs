/*
 * A mutable record of one contact as the client tracks it, with a serializer that writes it as
 * '&'-separated key=value pairs. Dummy contacts get ids beginning "X-" from a shared counter, and
 * IsDummyContact checks for that prefix. When HideNumbers is set on a voice contact ('V'), the
 * customer-side number reads back as CustomerDescription instead. Progress fields are set together
 * by SetProgressStart and cleared together by ResetProgressStart. ToString writes only the fields
 * that are set, escaping most values with JScript's escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ZalriRex.Tools;
using Microsoft.JScript;
using Belnolia.Client;

namespace Belnolia.Applications {
    /// <summary>
    /// Contact info as known by BelnoLiaClient.
    /// </summary>
    internal class ContactInfo {
        /// <summary>
        /// Shared by all threads; each dummy id is taken from an atomic increment of this value.
        /// </summary>
        private static long m_DummyContactCounter = DateTime.Now.Ticks / 10000 * 1000000;

        public static ContactInfo NewDummyContact(char media) {
            // Interlocked gives concurrent callers different values. X30 writes the value as
            // hexadecimal padded with zeros to 30 digits, so 255 becomes 28 zeros followed by FF.
            var x = System.Threading.Interlocked.Increment(ref m_DummyContactCounter).ToString("X30");

            // The X- prefix is what IsDummyContact tests, and state 'D' is what ToApiModel maps to
            // ContactState.Dummy.
            return new ContactInfo(media, "X-" + x) // must be unique
            {
                State = 'D',
                Direction = "O",
                InitialDirection = "O",
                Destination = "",
                Origin = "",
                RealContact = false,
                Context = "",
                ContactListId = "",
                CustomerId = "",
                ActivityId = "",
                IsPreview = false,
                Initiated = true
            };
        }

        public char Media;
        public string Id;
        public char State;

        public System.DateTime StartTime = System.DateTime.Now;

        private string m_Origin;

        public string Origin
        {
            // For a voice contact with HideNumbers set, any direction other than outbound "O"
            // returns CustomerDescription, or "" if that is null. The stored number is untouched
            // and comes back once HideNumbers is cleared.
            get {
                if (HideNumbers && Direction != "O" && Media == 'V') {
                    return CustomerDescription ?? "";
                }
                return m_Origin;
            }
            set { m_Origin = value; }
        }

        private string m_Destination;

        public string Destination
        {
            // This mirrors Origin: the destination is masked unless the direction is inbound "I".
            // With a null or unknown Direction, both numbers are therefore masked.
            get {
                if (HideNumbers && Direction != "I" && Media == 'V') {
                    return CustomerDescription ?? "";
                }

                return m_Destination;
            }
            set { m_Destination = value; }
        }

        public string UUI;
        public string Language;
        public string ActivityId, Queue, Direction, InitialDirection, RebootedId, RelatedId, Context, CustomerId, CustomerDescription, ContactListId, Script, ScriptParams, CampaignId;
        public string ContentLink;
        public string ContentHandler;
        public bool? AttachmentSupported;
        public bool IsCallbackNumberReadOnly;

        /// <summary>
        /// -1 means not set; ToString writes this value only when it is 0 or more.
        /// </summary>
        public int AutoAnswerDelay = -1;
        public bool? ShowAlertingDialog = null;

        /// <summary>
        /// Unlike AutoAnswerDelay, this defaults to 0, which passes the &gt;= 0 test in ToString.
        /// It is written unless set negative.
        /// </summary>
        public int AgentConnectionTimeout;

        /// <summary>
        /// 0 means none; any other value is written by ToString without escaping.
        /// </summary>
        public int ContentType;

        /// <summary>
        /// True only for ids starting with "X-", as produced by NewDummyContact. A null id counts
        /// as not dummy.
        /// </summary>
        public bool IsDummyContact {
            get {
                string cid = this.Id ?? "";
                return cid.StartsWith("X-");
            }
        }

        public bool Initiated;

        public bool RealContact, IsRecording, IsConference, AgentIsRecording;

        public List<string> ConferenceMembers = new List<string>();
        public Belnolia.Client.ScreenRecorderMode ScreenRecorderMode = Belnolia.Client.ScreenRecorderMode.RecordIfPossible;

        public ZalriRex.ApplicationServer.RecordingAuthorizationMode RecordingForbidden;

        public bool SearchModeAutoDialed;
        public bool IsPreview, IsDialFromSearch, IsSearchMode;
        public bool DistributionFailed;
        public bool WasConnected;

        public int WasConnectedForListenAndRecording = -1;

        public bool HideNumbers;
        public bool OnHold;
        public bool SystemDataUpdated;
        public XmlDocument ContextData;
        public string LastQualification;
        public bool? AllowShowHistory, DisableManualQualification;
        public int QualificationDelayOverride;

        public DateTime WrapupStarted = DateTime.MaxValue;

        public int MaxAttempts = int.MaxValue;
        public DateTime MinCBDate = DateTime.MinValue;

        /// <summary>
        /// Starts in state 'X', which ToApiModel reports as ContactState.End, until the caller
        /// changes it.
        /// </summary>
        public ContactInfo(char media, string id) {
            this.Media = media;
            this.Id = id;
            this.State = 'X';
        }

        public System.DateTime ProgressStartTime {
            get;
            internal set;
        }

        public int ProgressMaxValue {
            get;
            internal set;
        }

        public string ProgressDescription {
            get;
            internal set;
        }

        public string ProgressUnits {
            get;
            internal set;
        }

        public bool ExtendEnabled {
            get;
            internal set;
        }

        public bool? ExtendActive {
            get;
            internal set;
        }

        /// <summary>
        /// Clears progress by using fixed values: start at DateTime.MaxValue, max -1, empty texts
        /// and extension off. ExtendActive becomes false here, not null.
        /// </summary>
        public void ResetProgressStart() {
            ProgressStartTime = DateTime.MaxValue;
            ProgressMaxValue = -1;
            ProgressDescription = string.Empty;
            ProgressUnits = string.Empty;
            ExtendActive = false;
            ExtendEnabled = false;
        }

        /// <summary>
        /// Sets all six progress values in one call, stamping the start with local time.
        /// extendActive defaults to null, unlike the false set by ResetProgressStart.
        /// </summary>
        public void SetProgressStart(string description, int maxValue, string units, bool extendEnabled, bool? extendActive = null) {
            this.ProgressStartTime = DateTime.Now;
            this.ProgressMaxValue = maxValue;
            this.ProgressUnits = units;
            this.ProgressDescription = description;
            this.ExtendEnabled = extendEnabled;
            this.ExtendActive = extendActive;
        }

        public bool WrapupHandled, WrapupExtension;

        public string ConsultedBy;
        public bool IsConsulting;
        public DateTime? RestrictedDialStartDate;

        /// <summary>
        /// 1000 is only the initial capacity; the builder grows as needed.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder(1000);
            ToString(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Id, Media and State are always written, unescaped, and each later key appears only when
        /// its field is set. For example, a voice contact "A1" in state 'C' with Origin "123" and
        /// everything else at defaults gives
        /// Id=A1&amp;Media=V&amp;State=C&amp;From=123&amp;AgentConnectionTimeout=0&amp;ContactType=.
        /// </summary>
        public void ToString(StringBuilder sb) {
            sb.Append("Id=").Append(this.Id);
            sb.Append("&Media=").Append(this.Media);
            sb.Append("&State=").Append(this.State);

            // Origin and Destination go through their getters, so masked text is what gets written
            // under HideNumbers.
            if (this.Origin != null) {
                sb.Append("&From=").Append(GlobalObject.escape(this.Origin));
            }

            if (this.Destination != null) {
                sb.Append("&To=").Append(GlobalObject.escape(this.Destination));
            }

            if (this.UUI != null) {
                sb.Append("&UUI=").Append(GlobalObject.escape(this.UUI));
            }

            if (this.IsCallbackNumberReadOnly) {
                sb.Append("&IsCallbackNumberReadOnly=").Append(GlobalObject.escape(bool.TrueString));
            }

            if (this.Language != null) {
                sb.Append("&Language=").Append(GlobalObject.escape(this.Language));
            }

            if (this.Queue != null) {
                sb.Append("&Queue=").Append(GlobalObject.escape(this.Queue));
            }

            if (this.Direction != null) {
                sb.Append("&Direction=").Append(GlobalObject.escape(this.Direction));
            }

            if (this.RelatedId != null) {
                sb.Append("&RelatedId=").Append(GlobalObject.escape(this.RelatedId));
            }

            if (this.Context != null) {
                sb.Append("&Context=").Append(GlobalObject.escape(this.Context));
            }

            if (this.CampaignId != null) {
                sb.Append("&Campaign=").Append(GlobalObject.escape(this.CampaignId));
            }

            // ".1" is always appended, so activity A42 is written as Activity=A42.1.
            if (this.ActivityId != null) {
                sb.Append("&Activity=").Append(GlobalObject.escape(this.ActivityId + ".1"));
            }

            if (this.Script != null) {
                sb.Append("&Script=").Append(GlobalObject.escape(this.Script));
            }

            if (this.CustomerId != null) {
                sb.Append("&Customer=").Append(GlobalObject.escape(this.CustomerId));
            }

            if (this.CustomerDescription != null) {
                sb.Append("&CustomerDescription=").Append(GlobalObject.escape(this.CustomerDescription));
            }

            if (this.ContentLink != null) {
                sb.Append("&ContentLink=").Append(GlobalObject.escape(this.ContentLink));
            }

            if (this.ContentHandler != null) {
                sb.Append("&ContentHandler=").Append(GlobalObject.escape(this.ContentHandler));
            }

            if (this.AttachmentSupported != null) {
                sb.Append("&AttachmentSupported=").Append(GlobalObject.escape(this.AttachmentSupported.Value.ToString()));
            }

            if (this.ShowAlertingDialog != null) {
                sb.Append("&ShowAlertingDialog=").Append(GlobalObject.escape(this.ShowAlertingDialog.Value.ToString()));
            }

            if (this.AutoAnswerDelay >= 0) {
                sb.Append("&AutoAnswerDelay=").Append(GlobalObject.escape(AutoAnswerDelay.ToString()));
            }

            if (this.AgentConnectionTimeout >= 0) {
                sb.Append("&AgentConnectionTimeout=").Append(GlobalObject.escape(AgentConnectionTimeout.ToString()));
            }

            if (ContentType != 0) {
                sb.Append("&ContentType=").Append(ContentType);
            }

            if (this.ContactListId != null) {
                sb.Append("&ContactListId=").Append(GlobalObject.escape(this.ContactListId));
            }

            // ContactType defaults to "", so this key is written, empty, unless it is set to null.
            // Like ContentType, it is not escaped.
            if (this.ContactType != null) {
                sb.Append("&ContactType=").Append(this.ContactType);
            }

            if (this.ScriptParams != null) {
                sb.Append("&ScriptParams=").Append(GlobalObject.escape(this.ScriptParams));
            }

            // Only a mode other than RecordIfPossible is written, as its integer value.
            if (ScreenRecorderMode != Belnolia.Client.ScreenRecorderMode.RecordIfPossible) {
                sb.Append("&ScreenRecorderMode=").Append(((int)ScreenRecorderMode).ToString());
            }

        }

        public string ContactType = "";
    }
}
