/*
 * Extends the base state machine's handlers for monitoring, voice listening, screen viewing and
 * recording events so that each one also reports what it changed. Each override calls the base
 * handler first. It then raises one realtime, Agent-class supervision change for each identifier
 * the base returned, and hands the base result back unchanged. Listeners are told only after the
 * base handler has returned.
 */
namespace ZalriRex.Statistics
{
    using ZalriRex.Supervision;

    using Data;

    public partial class StateMachineSupervisor : StateMachine
    {
        /// <summary>
        /// A null from the base handler means there is nothing to report, so no change event is
        /// raised. The same null check guards every single-identifier handler in this class.
        /// </summary>
        protected override string MonitorStart(MonitorStart info)
        {
            var value = base.MonitorStart(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        protected override string MonitorEnd(MonitorEnd info)
        {
            var value = base.MonitorEnd(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        /// <summary>
        /// Voice listening start and stop follow the monitoring pattern: one event for a returned
        /// identifier, and none for null.
        /// </summary>
        protected override string VoiceListeningStart(VoiceListeningStart info)
        {
            var value = base.VoiceListeningStart(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        protected override string VoiceListeningStop(VoiceListeningStop info)
        {
            var value = base.VoiceListeningStop(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        /// <summary>
        /// Screen viewing is reported in the same Agent class and realtime mode as monitoring and
        /// listening.
        /// </summary>
        protected override string ViewScreenStart(ViewScreenStart info)
        {
            var value = base.ViewScreenStart(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        protected override string ViewScreenStop(ViewScreenStop info)
        {
            var value = base.ViewScreenStop(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        /// <summary>
        /// The base handler returns several identifiers here. One event is raised per element, in
        /// array order, so an empty array raises none and a two-element array raises two before it
        /// is returned.
        /// </summary>
        protected override string[] RecordingStart(RecordingStart info)
        {
            var value = base.RecordingStart(info);

            foreach (var result in value)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(result, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        /// <summary>
        /// As with recording start, each identifier returned for a stopped recording gets its own
        /// event.
        /// </summary>
        protected override string[] RecordingStop(RecordingStop info)
        {
            var value = base.RecordingStop(info);

            foreach(var result in value)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(result, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        /// <summary>
        /// Unlike recording start and stop, adding a recording request reports at most one
        /// identifier.
        /// </summary>
        protected override string AddRecordingRequest(AddRecordingRequest info)
        {
            var value = base.AddRecordingRequest(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }

        /// <summary>
        /// Removing a recording request also reports a single identifier and skips the event on
        /// null.
        /// </summary>
        protected override string RemoveRecordingRequest(RemoveRecordingRequest info)
        {
            var value = base.RemoveRecordingRequest(info);

            if (value != null)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }

            return value;
        }
    }
}
