/*
 * Counts ready states for a single media channel. The constructor registers the helper for
 * end-point refreshes through Init. Callers set Media or MediaType first, and
 * InternalSetReadyState then passes on only changes for that channel. Chat, email and telephony
 * are kept as they are, while callback and individual telephony are folded into undefined.
 */
using ZalriRex.Admin;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
	public class ActivityCounterHelper : BaseCounterHelper
	{
		private MediaType m_Media;

		public ActivityCounterHelper()
		{
			this.Init(DispatcherRefreshItem.EndPoints);
		}

		public MediaType Media
		{
			get
			{
				return this.m_Media;
			}
			set
			{
				this.m_Media = value;
			}
		}

		/// <summary>
		/// The getter maps anything other than chat, email or telephony to MediaUndefined. The
		/// setter stores callback or individual telephony as MediaUndefined, so setting
		/// MediaCallback and reading it back yields MediaUndefined. Any value not listed in the
		/// switch leaves the stored media unchanged.
		/// </summary>
		public MediaType MediaType
		{
			get
			{
				switch (this.Media)
				{
					case MediaType.MediaChat:
						return MediaType.MediaChat;
					case MediaType.MediaEmail:
						return MediaType.MediaEmail;
					case MediaType.MediaTelephony:
						return MediaType.MediaTelephony;
					default:
						return MediaType.MediaUndefined;
				}
			}
			set
			{
				switch (value)
				{
					case MediaType.MediaUndefined:
					case MediaType.MediaCallback:
					case MediaType.MediaIndividualTelephony:
						this.m_Media = MediaType.MediaUndefined;
						break;
					case MediaType.MediaTelephony:
						this.m_Media = MediaType.MediaTelephony;
						break;
					case MediaType.MediaEmail:
						this.m_Media = MediaType.MediaEmail;
						break;
					case MediaType.MediaChat:
						this.m_Media = MediaType.MediaChat;
						break;
				}

			}
		}

        protected override void InternalSetReadyState(AdminAccess admin, MediaType media, bool ready, ReadyCounterImpactedDelegate counterImpactDelegate)
        {
            // Ready-state changes for other media return here before the base counters are
            // touched. A helper whose media is MediaUndefined only reacts to media equal to
            // MediaUndefined.
            if(media != this.Media)return;
            base.InternalSetReadyState(admin, media, ready, counterImpactDelegate);
        }

        protected override void  PopulateStructureFromAdmin(AdminAccess admin, ReadyCounterImpactedDelegate counterImpactDelegate)
        {
        }
    }
}
