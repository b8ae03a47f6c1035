/*
 * Common appointment contract that Schedule reads: identity, owner, text, dummy flag and the time
 * span.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace Belnolia.Agenda
{
    public interface IAppointment
    {
        string Id { get; }
        string MemberId { get; set; }
        string Title { get; set; }
        string Description { get; set; }

        bool Dummy { get; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
    }
}
