namespace ZalriRex.Data
{

    /// <summary>
    /// Bezeichnet die bekannten Beziehungen. Der Wert entspricht der Id in der Datenbank.
    /// </summary>
    public enum RelationTypes
    {
        /// <summary>
        /// Undefinierte Relationenbeschreibung.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Rückruf auf denselben Agent.
        /// </summary>
        InboundCallback = 1,

        /// <summary>
        /// Der Agent will einen Kontakt erneut kontaktieren.
        /// </summary>
        OutboundCallback = 2,

        /// <summary>
        /// Ein teilnehmender Call wird auf ein anderes Device umgelegt.
        /// </summary>
        CallInContext = 3,

        /// <summary>
        /// Die über die Agent Console bestimmte Aktivität hat sich verändert.
        /// </summary>
        ActivityChange = 4,

        /// <summary>
        /// Zur Bearbeitung des Calls wurde ein zusätzlicher Deviceparticipent gebildet.
        /// </summary>
        ActivityConsultation = 5,

        /// <summary>
        /// Eine Beziehung wegen eines Neustart der Service Doamin CS oder CR
        /// </summary>
        Reboot = 6,

        /// <summary>
        /// Ein Versuch einer Verbindung hergestellt.
        /// </summary>
        Trial = 7,

        /// <summary>
        /// A call placed from a knowledge-base (web callback) conversation.
        /// </summary>
        KnowledgeBase = 8,

        // The controller's spelling of a contact with no particular relation.
        Standard = Undefined,
    }
}
