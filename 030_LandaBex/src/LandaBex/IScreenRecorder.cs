/*
 * Contract for a screen recorder driven by contact events. Open takes the contact info and a WPF
 * UserControl and returns a Uri. The Recording* calls report how recording progresses,
 * ContactStateChanged passes the combined contact flags, and the recorder reports back through
 * ScreenRecorderStateChanged.
 */
using System;
using Belnolia.Client.Agent;

namespace LandaBex
{
	public delegate void NotifyScreenRecorderState(ScreenRecorderState state);

	[Flags]
	public enum ScreenRecorderState
	{
		Off = 0, //'Off' means the recorded needs to be closed because
				 // - its process has crashed and will not be functional anymore
				 // - it has been disabled (UseScreenRecordingExtension)
				 // - ContactState has become FullyDisconnected and no ongoing recording
		Recording = 0x01, //'Connected'
		/// <summary>
		/// Combines with Recording, so both set gives 3.
		/// </summary>
		FullScreen = 0x02
	}

	[Flags]
	public enum RecordingContactState
	{
		Disconnected = 0, //Not connected to any contact
		Connected = 0x01, //At least connected to one Inbound contract
		Visible = 0x02  //Connected to a contact that is visible (=> not connected to data-entry-call
						//Visible and not connected are mutually exclusive.
	}

	public interface IScreenRecorder
	{
		Uri Open(IContactInfo contactInfo, System.Windows.Controls.UserControl scriptControl);
		/// <summary>
		/// fileIndex is nullable, so a recording can start with only a base name.
		/// </summary>
		void RecordingStarted(string fileBaseName, int? fileIndex);
		void RecordingSuspended();
		void RecordingForbidden();
		void RecordingStopped();
		void ContactStateChanged(RecordingContactState contactState);
		void Close();
		event NotifyScreenRecorderState ScreenRecorderStateChanged;
	}
}
