using System;
using System.Text;
using System.Collections.Specialized;

namespace Belnolia.Agenda
{
    public interface IMailboxConnection : IDisposable
    {
        string Element { get;}
    }
    
    public interface IAgendaConnection : IDisposable
    {
        string Element { get;}
    }

    public delegate void AgendaItemDelegate(IAgendaLink context, Appointment item);

    public interface IAgendaLink : IDisposable
    {
        event AgendaItemDelegate AgendaItemAdded;
        event AgendaItemDelegate AgendaItemUpdated;
        event AgendaItemDelegate AgendaItemRemoved;

        bool Load(string configFile);
        bool Start();
        void Unload();
        void DumpHtmlStatus(StringBuilder sb);

        string ContextId { get; }

        /// <summary>
        /// opens a connection to the appropriate mailbox (if possible)
        /// </summary>
        /// <param name="element">A unique identifier for the given mailbox</param>
        /// <returns>a connection to a mailbox resource, or null if the resource is not accessed through this link</returns>
        IAgendaConnection OpenConnection(string context, string element);
        void CloseConnection(IAgendaConnection connection);
        void KeepAlive();
    }

    public interface IGeoLocalization
    {
        /// <summary>
        /// Results are returned as arrays, so one query can match several candidate locations.
        /// </summary>
        Location[] FindLocation(string display);
        Location[] FindLocation(string addressLine, string postalCode, string city);
        Location[] FindLocation(string addressLine, string postalCode, string city, string country);

        Location[] FindLocation(Location location);
        /// <summary>
        /// Updates the given location in place; the boolean reports success.
        /// </summary>
        bool GeoCodeLocation(Location location);
    }

    public interface IQuotaManager : IInfoTarget
    {
        bool Load(object adminContext, NameValueCollection settings);
        bool Start();
        void Unload();
        /// <summary>
        /// These members use new to hide the IInfoTarget members of the same name, so an
        /// implementing class can supply separate implementations for each interface.
        /// </summary>
        new void AppointmentAdded();
        new void AppointmentDeleted();
        new void AppointmentChanged();
    }
    
    public interface IInfoTarget
    {
        void AppointmentAdded();
        void AppointmentDeleted();
        void AppointmentChanged();
    }

    /// <summary>
    /// Listed from least to most occupied; Schedule assigns them from the rate thresholds 0, 35, 70
    /// and 100.
    /// </summary>
    public enum ScheduleOccupationLevel
    {
        Free,
        Available = Free,
        Light,
        Medium,
        Heavy,
        Busy,
        // The agenda server's spellings of a slot that takes no more appointments.
        Full = Busy,
        AreaOccupied = Busy
    }
}
