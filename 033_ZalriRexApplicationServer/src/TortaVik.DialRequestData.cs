using System;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// A dial the dialer asks for (@@RequestDial on the dial's contact item): what to call and for
        /// whom, read from the item's data under ItemDataKeys (in that order), as the dialer writes it
        /// before the trigger.
        /// </summary>
        private partial class DialRequestData
        {
            internal static readonly string[] ItemDataKeys = new string[]
            {
                "@@CustomerId", "@@ContactListId", "@@ActivityId", "@@Destination", "@@Media", "@@TargetQueue", "@@TargetWorker",
                "@@CustomerDescription", "@@LockedDialing", "@@Manual", "@@Preview", "@@BlackListVerified", "@@Originator",
                "@@CarrierId", "@@Location", "@@ResourceId", "@@NumberingRulesEvaluated", "@@ExtendedCarrierId",
            };

            public string DialId { get; private set; }
            public string CustomerId { get; private set; }
            public string ContactListId { get; private set; }
            public string ActivityId { get; private set; }
            public string Destination { get; private set; }
            public MediaType Media { get; private set; }
            public string TargetQueueId { get; private set; }
            public string TargetWorkerId { get; private set; }
            public string Description { get; private set; }
            public bool LockedDialing { get; private set; }
            public bool Manual { get; private set; }
            public bool Preview { get; private set; }
            public bool BlacklistVerified { get; private set; }
            public string Originator { get; private set; }
            public string CarrierId { get; private set; }
            public string LocationId { get; private set; }
            public string ResourceId { get; private set; }
            public bool NumberingRulesEvaluated { get; private set; }
            public string ExtendedCarrierId { get; private set; }

            /// <summary>
            /// The request of dial dialId from the values of its item (ItemDataKeys order). Missing
            /// values are null (false for the flags, voice for the media); flags and media may be stored
            /// as their value or as text.
            /// </summary>
            internal static DialRequestData FromItemData(string dialId, object[] values)
            {
                Func<int, string> s = i => values == null || values[i] == null ? null : values[i].ToString();
                Func<int, bool> b = i => { bool v; return values != null && values[i] != null && (values[i] is bool ? (bool)values[i] : bool.TryParse(values[i].ToString(), out v) && v); };
                MediaType media = MediaType.Voice;
                if (values != null && values[4] is MediaType)
                    media = (MediaType)values[4];
                else if (s(4) != null)
                    Enum.TryParse(s(4), true, out media);
                return new DialRequestData(dialId, s(0), s(1), s(2), s(3), media, s(5), s(6), s(7), b(8), b(9), b(10), b(11), s(12), s(13), s(14), s(15), b(16), s(17));
            }
        }
    }
}
