using System;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.History
{
    /// <summary>
    /// Description of a contact
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Description of a contact")]
    public class HistoryContactSummary : ContactSummary
    {
        /// <summary>
        /// Duration of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Duration of the contact")]
        public TimeSpan Duration { get; protected set; }

        /// <summary>
        /// Is there an audio recording of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Is there an audio recording of the contact")]
        public bool HasRecording { get; protected set; }

        /// <summary>
        /// Is there a text transcription of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Is there a text transcription of the contact")]
        public bool HasTranscription { get; protected set; }
    }

    /// <summary>
    /// Description of a contact recording
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Description of a contact recording")]
    public class ContactRecording
    {
        /// <summary>
        /// Unique identifier of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Unique identifier of the contact")]
        public string ContactId { get; protected set; }

        /// <summary>
        /// Unique identifier of the recording
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Unique identifier of the recording")]
        public string RecordingId { get; protected set; }

        /// <summary>
        /// Recording mode
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Recording mode")]
        public RecordingMode Mode { get; protected set; }

        /// <summary>
        /// Recording format
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Recording format")]
        public RecordingFormat Format { get; protected set; }

        /// <summary>
        /// Recording codec
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Recording codec")]
        public RecordingCodec Codec { get; protected set; }

        /// <summary>
        /// Recording payload location
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Recording payload location")]
        public Uri Location { get; protected set; }
    }

    /// <summary>
    /// Description of a contact transcription
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Description of a contact transcription")]
    public class ContactTranscription
    {
        /// <summary>
        /// Unique identifier of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Unique identifier of the contact")]
        public string ContactId { get; protected set; }

        /// <summary>
        /// Unique identifier of the transcription
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Unique identifier of the transcription")]
        public string TranscriptionId { get; protected set; }

        /// <summary>
        /// Transcription mode
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Transcription mode")]
        public TranscriptionMode Mode { get; protected set; }

        /// <summary>
        /// Transcription format
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Transcription format")]
        public TranscriptionFormat Format { get; protected set; }

        /// <summary>
        /// Transcription payload location
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Transcription payload location")]
        public Uri Location { get; protected set; }
    }

    /// <summary>
    /// Description of a contact transcription payload
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Description of a contact transcription payload")]
    public class ContactTranscriptionPayload
    {
        /// <summary>
        /// Transcription mode
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Transcription mode")]
        public TranscriptionMode Mode { get; protected set; }

        /// <summary>
        /// Transcription format
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Transcription format")]
        public TranscriptionFormat Format { get; protected set; }

        /// <summary>
        /// Transcription payload encoding
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Transcription payload encoding")]
        public PayloadEncoding Encoding { get; protected set; }

        /// <summary>
        /// Transcription actual content
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Transcription actual content")]
        public string Content { get; protected set; }
    }
}
