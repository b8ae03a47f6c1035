using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ZalriRex.Shared;

namespace ZalriRex.Data
{
    /// <summary>
    /// The events database: the event server writes every event as a row of its Events table, and the
    /// reporting engine's import reads them back in order. A row holds Ident (identity, the event's
    /// id), EventId (its EventClassNames value), Parameters (its encoded properties), UTCDateTime,
    /// TimezoneOffset (minutes), SiteId and ServerId. Secondary connections get a copy of each event.
    /// The database and table are created when databaseUpdate is set. Write failures return -1 and
    /// leave the datalink's LastException.
    /// </summary>
    public class EventsDatabase
    {
        private const string Table = "Events";
        private readonly IDatalink m_Datalink;
        private readonly List<IDatalink> m_Secondary = new List<IDatalink>();

        public EventsDatabase(IDbManagementAddon dbManagementAddon, string dbType, DBConnectionProperties connectionProperties, int timeout, bool databaseUpdate)
        {
            m_Datalink = Open(dbManagementAddon, dbType, connectionProperties, timeout, databaseUpdate);
        }

        public EventsDatabase(IDbManagementAddon dbManagementAddon, ConnectionInfo primary, List<ConnectionInfo> secondary)
        {
            m_Datalink = Open(dbManagementAddon, primary.DatabaseType, primary.ConnectionProperties, primary.Timeout, primary.DatabaseUpdate);
            MultiTable = primary.MultiTable;
            if (secondary != null)
            {
                foreach (ConnectionInfo info in secondary)
                    m_Secondary.Add(Open(dbManagementAddon, info.DatabaseType, info.ConnectionProperties, info.Timeout, info.DatabaseUpdate));
            }
        }

        /// <summary>Kept from the settings; the events of every day go to the one Events table.</summary>
        public bool MultiTable { get; set; }

        public bool DebugActive
        {
            get { return m_Datalink.DebugActive; }
            set { m_Datalink.DebugActive = value; }
        }

        public IDatalink Datalink { get { return m_Datalink; } }

        public void BeginTransaction() { m_Datalink.BeginTransaction(); }
        public bool CommitTransaction() { return m_Datalink.CommitTransaction(); }
        public void RollbackTransaction() { m_Datalink.RollbackTransaction(); }

        /// <summary>Writes an event; its Ident, or -1.</summary>
        public int AddEvent(DateTime utcDateTime, int timezoneOffset, string siteId, string serverId, string eventId, string parameters)
        {
            return Add(m_Datalink, utcDateTime, timezoneOffset, siteId, serverId, eventId, parameters);
        }

        /// <summary>Writes a copy of the event to every secondary database; the last result.</summary>
        public int AddEventSecConnection(DateTime utcDateTime, int timezoneOffset, string siteId, string serverId, string eventId, string parameters)
        {
            int result = 0;
            foreach (IDatalink link in m_Secondary)
                result = Add(link, utcDateTime, timezoneOffset, siteId, serverId, eventId, parameters);
            return result;
        }

        /// <summary>The events after the given id, in order; null when the read failed.</summary>
        public IDataReader Read(long id)
        {
            return Select("SELECT Ident, EventId, Parameters, UTCDateTime, TimezoneOffset, ServerId, SiteId FROM Events WHERE Ident > @p0 ORDER BY Ident", id);
        }

        /// <summary>At most count events after the given id, in order.</summary>
        public IDataReader Read(long id, int count)
        {
            return Select("SELECT TOP (@p1) Ident, EventId, Parameters, UTCDateTime, TimezoneOffset, ServerId, SiteId FROM Events WHERE Ident > @p0 ORDER BY Ident", id, count);
        }

        private IDataReader Select(string query, params object[] values)
        {
            return ((SQLDatalink)m_Datalink).Select(query, values);
        }

        private static int Add(IDatalink link, DateTime utcDateTime, int timezoneOffset, string siteId, string serverId, string eventId, string parameters)
        {
            return link.InsertReturnIdentity(new ArrayList { "UTCDateTime", "TimezoneOffset", "SiteId", "ServerId", "EventId", "Parameters" },
                new ArrayList { utcDateTime, timezoneOffset, siteId ?? "", serverId ?? "", Convert.ToInt32(eventId), parameters }, Table);
        }

        private static IDatalink Open(IDbManagementAddon dbManagementAddon, string dbType, DBConnectionProperties connectionProperties, int timeout, bool databaseUpdate)
        {
            IDatalink link = DatalinkSchema.Create(dbType, connectionProperties, timeout);
            if (databaseUpdate)
            {
                DatalinkSchema.CreateDatabase(connectionProperties, dbManagementAddon, DatabasePurpose.CRLog);
                int result = link.Execute("IF OBJECT_ID(N'Events') IS NULL CREATE TABLE [Events] ([Ident] bigint IDENTITY(1,1) PRIMARY KEY, [EventId] int NOT NULL, [Parameters] nvarchar(max) NULL, [UTCDateTime] datetime NOT NULL, [TimezoneOffset] int NOT NULL, [SiteId] nvarchar(50) NULL, [ServerId] nvarchar(50) NULL)");
                if (result < 0 && link.LastException != null)
                    throw link.LastException;
            }
            return link;
        }
    }
}

namespace ZalriRex.Shared
{
    /// <summary>One events database connection of the event server's settings (primary or secondary).</summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(ZalriRex.Data.DBConnectionProperties connectionProperties, string databaseType, bool isPrimary, bool multiTable, int timeout, bool databaseUpdate)
        {
            ConnectionProperties = connectionProperties;
            DatabaseType = databaseType;
            IsPrimary = isPrimary;
            MultiTable = multiTable;
            Timeout = timeout;
            DatabaseUpdate = databaseUpdate;
        }

        public ZalriRex.Data.DBConnectionProperties ConnectionProperties { get; private set; }
        public string DatabaseType { get; private set; }
        public bool IsPrimary { get; private set; }
        public bool MultiTable { get; private set; }
        public int Timeout { get; private set; }
        public bool DatabaseUpdate { get; private set; }
    }
}
