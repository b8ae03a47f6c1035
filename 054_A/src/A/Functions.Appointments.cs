using System;
using Belnolia.Applications.AgentExtensions;

namespace A
{
    /// <summary>ListTimeSlot(queueId, from, contactDescription, overlapping): the week's slots of the queue's callback context.</summary>
    class ListTimeSlotFunction : AgendaFunction
    {
        CK application;

        internal ListTimeSlotFunction(CK application) : base("ListTimeSlot") { this.application = application; }

        public override object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            base.Invoke(session, agentInfo, parameters);
            return this.application.ListTimeSlot((string)parameters[0], (DateTime)parameters[1], (string)parameters[2], (int)parameters[3] != 0);
        }

        public override ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "queueId"), new ExtensionParameter(SimpleDataType.DateTime, "from"), new ExtensionParameter(SimpleDataType.String, "contactDescription"), new ExtensionParameter(SimpleDataType.Int, "overlapping") }; }
        }
    }

    /// <summary>GetMemberAppointments(from, memberId): the member's week.</summary>
    class GetMemberAppointmentsFunction : AgendaFunction
    {
        CK application;

        internal GetMemberAppointmentsFunction(CK application) : base("GetMemberAppointments") { this.application = application; }

        public override object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            base.Invoke(session, agentInfo, parameters);
            return this.application.GetMemberAppointments((DateTime)parameters[0], this.application.AdminAccess.GetAppointmentsMember((string)parameters[1]));
        }

        public override ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.DateTime, "from"), new ExtensionParameter(SimpleDataType.String, "memberId") }; }
        }
    }

    /// <summary>BookAppointment(interactionId, fromTime, duration, label, areaId): id;from;member;... of the appointment booked.</summary>
    class BookAppointmentFunction : AgendaFunction
    {
        CK application;

        internal BookAppointmentFunction(CK application) : base("BookAppointment") { this.application = application; }

        public override object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            base.Invoke(session, agentInfo, parameters);
            return this.application.BookAppointment((string)parameters[0], (DateTime)parameters[1], (int)parameters[2], (string)parameters[3], (string)parameters[4]);
        }

        public override ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "interactionId"), new ExtensionParameter(SimpleDataType.DateTime, "fromTime"), new ExtensionParameter(SimpleDataType.Int, "duration"), new ExtensionParameter(SimpleDataType.String, "label"), new ExtensionParameter(SimpleDataType.String, "areaId") }; }
        }
    }

    /// <summary>CancelAppointment(interactionId, appointmentId): the number of appointments deleted.</summary>
    class CancelAppointmentFunction : AgendaFunction
    {
        CK application;

        internal CancelAppointmentFunction(CK application) : base("CancelAppointment") { this.application = application; }

        public override object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            base.Invoke(session, agentInfo, parameters);
            return this.application.CancelAppointment((string)parameters[0], (string)parameters[1]);
        }

        public override ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "interactionId"), new ExtensionParameter(SimpleDataType.String, "appointmentId") }; }
        }
    }

    /// <summary>GetAppointment(appointmentId).</summary>
    class GetAppointmentFunction : AgendaFunction
    {
        CK application;

        internal GetAppointmentFunction(CK application) : base("GetAppointment") { this.application = application; }

        public override object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            base.Invoke(session, agentInfo, parameters);
            return this.application.GetAppointment((string)parameters[0]);
        }

        public override ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "appointmentId") }; }
        }
    }

    /// <summary>FindAppointmentsMembers(interactionId, areaId).</summary>
    class FindAppointmentsMembersFunction : AgendaFunction
    {
        CK application;

        internal FindAppointmentsMembersFunction(CK application) : base("FindAppointmentsMembers") { this.application = application; }

        public override object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            base.Invoke(session, agentInfo, parameters);
            return this.application.FindAppointmentsMembers((string)parameters[0], (string)parameters[1]);
        }

        public override ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "interactionId"), new ExtensionParameter(SimpleDataType.String, "areaId") }; }
        }
    }
}
