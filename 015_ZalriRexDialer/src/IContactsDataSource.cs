using System;
using System.Xml;
using System.Collections.Specialized;
using System.Collections.Generic;

using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource : IDisposable, IComparable
    {
        /// <summary>
        /// Gets the unique identifier for this data source.
        /// A data source is a source of contacts.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the weighted expected profit for reaching a contact from this data source.
        /// </summary>
        int ExpectedProfit { get; }

        /// <summary>
        /// Gets or sets the maximum number of consecutive End Detections allowed on this data source.
        /// 
        /// After this number of consecutive EndDetection, the data source will deactivate end detection and
        /// place calls in the queue after disconnection.
        /// 
        /// A value of -1 means infinite end detections
        /// </summary>
        int MaxConsecutiveEndDetections { get; set; }
        /// <summary>
        /// Not described here. Setters let the host push values after construction, so
        /// implementations should not assume these are fixed at Initialize.
        /// </summary>
        int MaxRetrievalSkipped { get; set; }
        /// <summary>
        /// Set by the host, and independent of IDialerSettings.UseConnectionPool, which the host
        /// may copy in.
        /// </summary>
        bool UseConnectionPool { get; set; }

        /// <summary>
        /// Gets or sets the monitoring attached to this provider.
        /// Is used for logging any diagnostics/trace of the provider, its datasources and the application.
        /// </summary>
        IMonitoring Monitoring { get; set; }

        /// <summary>
        /// Initialize the datasource.
        /// A datasource is a source of contactsDataSource.
        /// </summary>
        /// <param name="id">A unique identifier for possible future reference</param>
        /// <param name="connection">The application database connection string</param>
        /// <param name="dataSource">A custom string specific to the extended ContactsProvider</param>
        /// <param name="configuration">A custom XmlNodeList specific to the extended ContactsProvider</param>
        /// <param name="extraData">A name value collection thats gives access to configurations available at the project level</param>
        void Initialize(string id, string connection, string dataSource, XmlNodeList configuration, NameValueCollection extraData);

        /// <summary>
        /// Gets a contact using its id. 
        /// </summary>
        /// <param name="contactId">Id of the contact to retrieve</param>
        /// <param name="customerId">Id of the customer for a contact to retrieve</param>
        /// <returns>A ContactInformation describing the contact</returns>
        ContactInformation GetContact(string contactId, string customerId);
        /// <summary>
        /// Gets a contact using its id. 
        /// </summary>
        /// <param name="contactId">Id of the contact to retrieve</param>
        /// <returns>A ContactInformation describing the contact</returns>
        ContactInformation GetContact(string contactId);
        /// <summary>
        /// Retrieve the next contacts (DEPRECATED)
        /// </summary>
        /// <param name="count">The max number of contacts to retrieve for this media at once</param>
        /// <param name="media">The media for which to retrieve contacts</param>
        /// <param name="currentActivity">The activity to poll for contacts</param>
        /// <returns>The list of contacts</returns>     
        ContactInformation[] GetNextContacts(int count, MediaType media, string currentActivity);

        /// <summary>
        /// Retrieve the next progressive contacts (DEPRECATED)
        /// </summary>
        /// <param name="count">The max number of contacts to retrieve for this media at once</param>
        /// <param name="media">The media for which to retrieve contacts</param>
        /// <param name="currentActivity">The activity to poll for contacts</param>
        /// <returns>The list of contacts</returns>
        ContactInformation[] GetNextProgressiveContacts(int count, MediaType media, string currentActivity);

        /// <summary>
        /// Retrieve the next non targeted callbacks for a specific activity (DEPRECATED)
        /// </summary>
        /// <param name="count">The max number of contacts to retrieve for this media at once</param>
        /// <param name="media">The media for which to retrieve contacts</param>
        /// <param name="currentActivity">The activity for which we need to find a queue</param>
        /// <param name="needDialingModeOverride">Indicates if the dial mode used has already been determined. In case of preview dial activity</param>
        ContactInformation[] GetNonTargetedCallbacks(int count, MediaType media, string currentActivity, bool needDialingModeOverride);

        /// <summary>
        /// Retrieve the next targeted callbacks for a specific activity for a specific agent (DEPRECATED)
        /// </summary>
        /// <param name="media">The media for which to retrieve contacts</param>
        /// <param name="currentActivity">The activity to poll for contacts</param>
        /// <returns>The list of contacts</returns>        
        ContactInformation[] GetTargetedCallbacks(MediaType media, string currentActivity);

        /// <summary>
        /// Gets numbers about the contacts database (DEPRECATED)
        /// </summary>
        /// <param name="media">The media for which to retrieve informations</param>
        /// <param name="activity">The activity to analyze for information</param>
        /// <returns>Some informations about contacts. could be null</returns>
        SystemDataInformation GetSystemDataInformation(MediaType media, string activity);

        /// <summary>
        /// Executes a DB action string and returns a map from name to count. The contract leaves
        /// the format of the string to the implementation.
        /// </summary>
        IDictionary<string, int> DBAction(string toExecute);

        /// <summary>
        /// Unlock the contacts in entries. By default, contacts are locked when they are dispenced as part of retrieving contacts.
        /// </summary>
        /// <param name="ids">Internal Ids of the redords to unlock</param>
        void UnlockContacts(string[] ids);

        /// <summary>
        /// Set the result of the last dial for a target. Will call the appropriate Suggest method based on the DialDisconnectionReason (DEPRECATED)
        /// </summary>
        /// <param name="internalid">The contact internalid associated with the notification</param>
        /// <param name="activity">The activity of the contact</param>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="disconnectReason">The dialing status associated with the dial</param>
        /// <param name="destination">The destination dialed</param>
        void SetContactDialingStatus(string internalid, string activity, string contactId, DialDisconnectionReason disconnectReason, string destination);

        /// <summary>
        /// Set the result of the last dial for a target (DEPRECATED)
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="agentId">Can be used to retrieve additionnal information at the client level</param>
        /// <param name="targetHandler">The new handler for the callback</param>
        /// <param name="targetActivityId">The targeted activity for the callback. Since ICV4, headers field</param>
        /// <param name="previousActivity">The previous activity used for dialing the contact. Can be used to resume dialing at the right point</param>
        /// <param name="targetDestination">The targeted destination</param>
        /// <param name="dialStartDate">The starting date of the dial. Is usefull for determining when to retry</param>
        /// <param name="dialEndDate">The ending date of the dial</param>
        /// <param name="dialingModeOverride">Used to override any dialing window. This is useful for callback calls</param>
        /// <param name="increaseDialed">Indicates if the number of dials should be increased</param>
        void SuggestNextActionIsCallback(string contactId, string agentId, string targetHandler, string targetActivityId, string previousActivity, string targetDestination, DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride, bool increaseDialed);

        /// <summary>
        /// Set the result of the last dial for a target (DEPRECATED)
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="state">Additionnal informations about the state of the call. Can be used to retrieve additionnal information at the client level</param>
        /// <param name="dialStartDate">The starting date of the dial. If not specified, will use now.</param>
        /// <param name="dialingModeOverride">Used to override any dialing window. This is useful for callback calls</param>
        /// <param name="activityChange">Indicates that the dial has finished but that their is still time to find an agent. The logic starts over at this point in this new activity</param>
        /// <param name="increaseDialed">Indicates if the number of dials should be increased</param>
        void SuggestNextActionIsRetryAt(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed);

        /// <summary>
        /// Set the result of the last dial for a target. (DEPRECATED)
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="state">Additionnal informations about the state of the call. Can be used to retrieve additionnal information at the client level</param>
        /// <param name="dialStartDate">The starting date of the dial. If not specified, will use now.</param>
        /// <param name="dialingModeOverride">Used to override any dialing window. This is useful for callback calls</param>
        /// <param name="activityChange">Indicates that the dial has finished but that their is still time to find an agent. The logic starts over at this point in this new activity</param>
        /// <param name="increaseDialed">Indicates if the number of dials should be increased</param>
        void SuggestNextActionIsRetryNotBefore(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed);

        /// <summary>
        /// Set the result of the last dial for a target (DEPRECATED)
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="state">Additionnal informations about the state of the call. Can be used to retrieve additionnal information at the client level</param>
        /// <param name="agentId">Can be used to retrieve additionnal information at the client level</param>
        /// <param name="increaseDialed">Indicates if the number of dials should be increased</param>
        void SuggestNextActionIsDoNotRetry(string contactId, ContactState state, string agentId, bool increaseDialed);
        
        /// <summary>
        /// Set a new activityId for a contact. Will result in destroying any callbacks for this contact in other activities (DEPRECATED)
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="newActivityId">The new activity to attribute to the contact</param>
        /// <param name="state">Indicates the state from which the transition is made</param>
        /// <param name="handlerActivity">The current activity for the target handler</param>
        /// <param name="handler">The target handler</param>
        void SetNewActivity(string contactId, string newActivityId, ContactState state, string handlerActivity, string handler);
        
        /// <summary>
        /// Set the qualification for a contact
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="qualificationId">The new qualification for the contact</param>
        void SetQualification(string contactId, string qualificationId);

        /// <summary>
        /// Set the actions for all contacts without status (State other then 'Callback', 'InQueue' or 'Do not dial')(DEPRECATED)
        /// </summary>
        /// <param name="count">Number of missed required to execute this rule</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it.</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        void VerifyMissedAndRetryNotBefore(int count, int delayInMinutes, int dialingModeOverride);

        /// <summary>
        /// Set the actions for all contacts without status (State other then 'Callback', 'InQueue' or 'Do not dial') (DEPRECATED)
        /// </summary>
        /// <param name="count">Number of missed required to execute this rule</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it.</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        void VerifyMissedAndRetryAt(int count, int delayInMinutes, int dialingModeOverride);

        /// <summary>
        /// Set the actions for all contacts without status (State other then 'Callback', 'InQueue' or 'Do not dial') (DEPRECATED)
        /// </summary>
        /// <param name="count">Number of missed required to execute this rule</param>
        void VerifyMissedAndDoNotRetry(int count);

        /// <summary>
        /// Set the actions for all contacts without status (State other then 'Callback', 'InQueue' or 'Do not dial') (DEPRECATED)
        /// </summary>
        /// <param name="count">Number of missed required to execute this rule</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it.</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        void VerifyMissedAndCallback(int count, int delayInMinutes, int dialingModeOverride);
    }
    
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource2 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Set the qualification for a contact
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="qualificationId">The new qualification id for the contact, set to empty to reset qualification</param>
        /// <param name="argued">Set to true is the agent argued with the qualification tree</param>
        /// <param name="positive">-1 for no answer, 1 for answer, 2+ for success</param>
        void SetQualification(string contactId, string qualificationId, bool argued, int positive, bool exportable);

        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'try not before'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it. Can be 0 for no delay at all</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        void VerifyMissedAndRetryNotBefore(int count, int consecutiveness, int delayInMinutes, int dialingModeOverride);

        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'try at'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it.Can be 0 for no delay at all</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        void VerifyMissedAndRetryAt(int count, int consecutiveness, int delayInMinutes, int dialingModeOverride);

        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'do not retry'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        void VerifyMissedAndDoNotRetry(int count, int consecutiveness);

        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'callback'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it.Can be 0 for no delay at all</param>
        /// <param name="validityInMinutes">The number of minutes the callback is valid. This is only a suggestion. Implementation can override it.</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        /// <param name="looseTaregtHandler">If the handler is busy and this property is true, push back into queue and lose affinity</param>
        void VerifyMissedAndCallback(int count, int consecutiveness, int delayInMinutes, int validityInMinutes, int dialingModeOverride, bool looseTaregtHandler);
    }
	/// <summary>
	/// A contact can provide the Dialer with the next contact to dial. 
	/// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
	/// A first call to the provider will inform it of the configuration for the provider.
	/// It is then able to connect to its underlying data structures
	/// </summary>
	public interface IContactsDataSource3 : IContactsDataSource2, IContactsDataSource, IDisposable, IComparable
	{
		/// <summary>
		/// Return the number of contacts that have exceeded CallingTime. Only known contacts are analyzed. Locked records are ignored.
		/// </summary>
		/// <param name="media">The media for which to retrieve informations</param>
		/// <param name="currentActivity">The activity to analyze for information</param>
		/// <returns>An array of 4 numbers (count of all contacts for this datasource/current activity, count of dialable now contacts for this datasource/current activity
		///					count of all contacts for this datasource, count of dialable now contacts for this datasource)</returns>
		int[] GetDialableNowCount(MediaType media, string currentActivity);

	}
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource4 : IContactsDataSource3, IContactsDataSource2, IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Initialize the datasource.
        /// A datasource is a source of contactsDataSource.
        /// </summary>
        /// <param name="id">A unique identifier for possible future reference</param>
        /// <param name="connectionProperties">The application database connection string</param>
        /// <param name="dataSource">A custom string specific to the extended ContactsProvider</param>
        /// <param name="configuration">A custom XmlNodeList specific to the extended ContactsProvider</param>
        /// <param name="extraData">A name value collection thats gives access to configurations available at the project level</param>
        void Initialize(string id, DBConnectionProperties connectionProperties, string dataSource, XmlNodeList configuration, NameValueCollection extraData);
    }
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource5 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Initialize the datasource.
        /// A datasource is a source of contactsDataSource.
        /// </summary>
        /// <param name="id">A unique identifier for possible future reference</param>
        /// <param name="connection">The application database connection string</param>
        /// <param name="dataSource">A custom string specific to the extended ContactsProvider</param>
        /// <param name="configuration">A custom XmlNodeList specific to the extended ContactsProvider</param>
        /// <param name="extraData">A name value collection thats gives access to configurations available at the project level</param>
        /// <param name="admin">Admin API for the application</param>
        void Initialize(string id, string connection, string dataSource, XmlNodeList configuration, NameValueCollection extraData, AdminAccess admin);

        /// <summary>
        /// Indicates that the contact is now being dialed. The lock on the contact must be held if the contact
        /// has been retrieve by GetNextContact, GetTargetedCallbacks or GetNonTargetedCallbacks.
        /// </summary>
        /// <param name="contactId">Id of the contact being dialed (unique inside the datasource)</param>
        void SetDialingStarted(string contactId);

        /// <summary>
        /// Indicates that the contact has been terminated by email for example
        /// </summary>
        /// <param name="contactId">Id of the contact being dialed (unique inside the datasource)</param>
        /// <param name="agentId">Agent who have terminated the contact</param>
        void SetContactTerminated(string contactId, string agentId);
    }
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource6 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Set the result of the last dial for a target
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="agentId">Can be used to retrieve additionnal information at the client level</param>
        /// <param name="targetHandler">The new handler for the callback</param>
        /// <param name="targetActivityId">The targeted activity for the callback. Since ICV4, headers field</param>
        /// <param name="previousActivity">The previous activity used for dialing the contact. Can be used to resume dialing at the right point</param>
        /// <param name="targetDestination">The targeted destination</param>
        /// <param name="dialStartDate">The starting date of the dial. Is usefull for determining when to retry</param>
        /// <param name="dialEndDate">The ending date of the dial</param>
        /// <param name="dialingModeOverride">Used to override any dialing window. This is useful for callback calls</param>
        /// <param name="increaseDialed">Indicates if the number of dials should be increased</param>
        /// <param name="voicemail">True to leave a voicemail, false to wait for the agent to dial</param>
        /// <param name="voicemailResource">Resource of the media file to play to leave a voicemail</param>
        void SuggestNextActionIsCallback(string contactId, string agentId, string targetHandler, string targetActivityId, string previousActivity, string targetDestination, DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride, bool increaseDialed, string voicemail, string voicemailResource);
    }
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource7 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Set the result of the last dial for a target
        /// </summary>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="agentId">Can be used to retrieve additionnal information at the client level</param>
        /// <param name="targetHandler">The new handler for the callback</param>
        /// <param name="targetActivityId">The targeted activity for the callback. Since ICV4, headers field</param>
        /// <param name="previousActivity">The previous activity used for dialing the contact. Can be used to resume dialing at the right point</param>
        /// <param name="targetDestination">The targeted destination</param>
        /// <param name="dialStartDate">The starting date of the dial. Is usefull for determining when to retry</param>
        /// <param name="dialEndDate">The ending date of the dial</param>
        /// <param name="dialingModeOverride">Used to override any dialing window. This is useful for callback calls</param>
        /// <param name="increaseDialed">Indicates if the number of dials should be increased</param>
        /// <param name="voicemail">True to leave a voicemail, false to wait for the agent to dial</param>
        /// <param name="voicemailResource">Resource of the media file to play to leave a voicemail</param>
        /// <param name="UUI">User to user information which will be linked to the activity created by the callback request</param>
        void SuggestNextActionIsCallback(string contactId, string agentId, string targetHandler, string targetActivityId, string previousActivity, string targetDestination, DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride, bool increaseDialed, string voicemail, string voicemailResource, string UUI);
    }
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource8 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'try not before'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it. Can be 0 for no delay at all</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        /// <param name="targetHandlers">All handlers that had a contact affected (out parameter)</param>
        void VerifyMissedAndRetryNotBefore(int count, int consecutiveness, int delayInMinutes, int dialingModeOverride, out System.Collections.Generic.IEnumerable<string> targetHandlers);

        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'try at'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it.Can be 0 for no delay at all</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        /// <param name="targetHandlers">All handlers that had a contact affected (out parameter)</param>
        void VerifyMissedAndRetryAt(int count, int consecutiveness, int delayInMinutes, int dialingModeOverride, out System.Collections.Generic.IEnumerable<string> targetHandlers);

        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'do not retry'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        /// <param name="targetHandlers">All handlers that had a contact affected (out parameter)</param>
        void VerifyMissedAndDoNotRetry(int count, int consecutiveness, out System.Collections.Generic.IEnumerable<string> targetHandlers);

        /// <summary>
        /// Set contacts in a contact list with at least a missed or locked dial which has been present for a
        /// minimum consecutive number of dials as 'callback'
        /// </summary>
        /// <param name="count">Minimum number of missed or locked dial</param>
        /// <param name="consecutiveness">Minimum number of consecutive missed or locked dial</param>
        /// <param name="delayInMinutes">The number of minutes to impose before retrying. This is only a suggestion. Implementation can override it.Can be 0 for no delay at all</param>
        /// <param name="validityInMinutes">The number of minutes the callback is valid. This is only a suggestion. Implementation can override it.</param>
        /// <param name="dialingModeOverride">Used to override any dialing window instead of converting to DialingMode.None</param>
        /// <param name="looseTaregtHandler">If the handler is busy and this property is true, push back into queue and lose affinity</param>
        /// <param name="targetHandlers">All handlers that had a contact affected (out parameter)</param>
        void VerifyMissedAndCallback(int count, int consecutiveness, int delayInMinutes, int validityInMinutes, int dialingModeOverride, bool looseTaregtHandler, out System.Collections.Generic.IEnumerable<string> targetHandlers);
    }
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource9 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Set the result of the last dial for a target. Will call the appropriate Suggest method based on the DialDisconnectionReason (DEPRECATED)
        /// </summary>
        /// <param name="internalid">The contact internalid associated with the notification</param>
        /// <param name="activity">The activity of the contact</param>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="disconnectReason">The dialing status associated with the dial</param>
        /// <param name="destination">The destination dialed</param>
        /// <param name="originator">The server the dialer is connected to</param>
        /// <param name="originatorStrategy">The strategy on the server which is responsible for the call</param>
        /// <param name="destinationStrategy">The strategy on the server which terminated/answered the call</param>
        void SetContactDialingStatus(string internalid, string activity, string contactId, DialDisconnectionReason disconnectReason, string destination, string originator, int originatorStrategy, int destinationStrategy);
    }

    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource10 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Set the result of the last dial for a target. Will call the appropriate Suggest method based on the DialDisconnectionReason
        /// </summary>
        /// <param name="internalid">The contact internalid associated with the notification</param>
        /// <param name="activity">The activity of the contact</param>
        /// <param name="contactId">The contact id associated with the dial</param>
        /// <param name="disconnectReason">The dialing status associated with the dial</param>
        /// <param name="destination">The destination dialed</param>
        /// <param name="originator">The server the dialer is connected to</param>
        /// <param name="originatorStrategy">The strategy on the server which is responsible for the call</param>
        /// <param name="destinationStrategy">The strategy on the server which terminated/answered the call</param>
        /// <param name="totalDialed">The total number of dials made for this contact (number of activities with a previous activity set in their history + any non polled dials)</param>
        /// <param name="dialHistory">The last dailHistoryCount activity dial history separated by a ','</param>
        void SetContactDialingStatus(string internalid, string activity, string contactId, DialDisconnectionReason disconnectReason, string destination, string originator, int originatorStrategy, int destinationStrategy, int totalDialed, string dialHistory);
    }
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource11 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Retrieve the next contacts
        /// </summary>
        /// <param name="count">The max number of contacts to retrieve for this media at once</param>
        /// <param name="media">The media for which to retrieve contacts</param>
        /// <param name="currentActivity">The activity to poll for contacts</param>
        /// <param name="skills">Only contacts in this activity using these skills are retrieved</param>
        /// <returns>The list of contacts</returns>
        ContactInformation[] GetNextContacts(int count, MediaType media, string currentActivity, string skills);

        /// <summary>
        /// Retrieve the next progressive contacts
        /// </summary>
        /// <param name="count">The max number of contacts to retrieve for this media at once</param>
        /// <param name="media">The media for which to retrieve contacts</param>
        /// <param name="currentActivity">The activity to poll for contacts</param>
        /// <param name="skills">Only contacts in this activity using these skills are retrieved</param>
        /// <returns>The list of contacts</returns>
        ContactInformation[] GetNextProgressiveContacts(int count, MediaType media, string currentActivity, string skills);

        /// <summary>
        /// Retrieve the next non targeted callbacks for a specific activity
        /// </summary>
        /// <param name="count">The max number of contacts to retrieve for this media at once</param>
        /// <param name="media">The media for which to retrieve contacts</param>
        /// <param name="currentActivity">The activity for which we need to find a queue</param>
        /// <param name="needDialingModeOverride">Indicates if the dial mode used has already been determined. In case of preview dial activity</param>
        /// <param name="skills">Only contacts in this activity using these skills are retrieved</param>
        ContactInformation[] GetNonTargetedCallbacks(int count, MediaType media, string currentActivity, bool needDialingModeOverride, string skills);
    }

    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource12 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Lock the contact in entries. By default, contacts are locked when they are dispenced as part of retrieving contacts.
        /// </summary>
        /// <param name="ids">Internal Ids of the redords to unlock</param>
        void LockContacts(string[] ids);
    }
    /// <summary>
    /// A contact can provide the Dialer with the next contact to dial. 
    /// More than one contact can be available, allowing the dialer to fetch many contacts at once or alternate across the contacts.
    /// A first call to the provider will inform it of the configuration for the provider.
    /// It is then able to connect to its underlying data structures
    /// </summary>
    public interface IContactsDataSource13 : IContactsDataSource, IDisposable, IComparable
    {
        /// <summary>
        /// Gets a contact using its id, but without locking it. 
        /// </summary>
        /// <param name="contactId">Id of the contact to retrieve</param>
        /// <returns>A ContactInformation describing the contact</returns>
        ContactInformation GetContactNoLock(string contactId);
    }
}
