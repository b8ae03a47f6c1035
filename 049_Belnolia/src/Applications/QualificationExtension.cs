using System;
using System.Globalization;
using ZalriRex.Admin;
using Belnolia.Api.Models;

namespace Belnolia.Applications
{
    internal static class QualificationExtension
    {
        /// <summary>
        /// The qualification an agent gives, as the workflows and the dialer action see it. A null
        /// qualification gives null. The callback date is "yyyyMMddHHmm" (local time); the callback
        /// stays valid callbackValidity minutes from it. The retry delay is the qualification's delay
        /// in seconds.
        /// </summary>
        internal static AgentQualificationAction ToApiModel(this Qualification qualif, string qualificationIdentifier, string memo, string callbackDate, string callbackPhone, string callbackTargetAgent, int callbackValidity)
        {
            if (qualif == null) { return null; }

            var model = new AgentQualificationAction();
            model.Id = qualif.Id;
            model.Argued = qualif.Argued;
            model.Positive = qualif.Positive;
            model.Action = (QualificationActionType)qualif.Action;
            model.ActionParameters = qualif.ActionParameters;
            model.NewActivityId = qualif.NewActivity;
            model.SystemMapping = qualif.SystemMapping;
            model.CustomValue = qualif.CustomValue;
            model.Exportable = qualif.Exportable;
            model.TriggerHangup = qualif.TriggerHangup;
            model.IgnoreMaxDialAttempts = qualif.IgnoreMaxDialAttempts;
            model.RetryDelay = TimeSpan.FromSeconds(qualif.Delay);
            DateTime start;
            if (!string.IsNullOrEmpty(callbackDate) && DateTime.TryParseExact(callbackDate, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out start))
            {
                model.CallbackStartTime = start;
                model.CallbackEndTime = start.AddMinutes(callbackValidity);
            }
            model.CallbackNumber = callbackPhone;
            model.CallbackTargetAgent = callbackTargetAgent;
            model.Memo = memo;
            return model;
        }
    }
}
