/*
 * Contract for a player that opens a source URI into a WPF UserControl and closes it, reporting
 * state changes as combinable flags.
 */
using System;

namespace LandaBex
{
	public delegate void NotifyScreenPlayerState(ScreenPlayerState state);

	[Flags]
	public enum ScreenPlayerState
	{
		Off = 0,
		/// <summary>
		/// These are flags, so Playing | FullScreen gives 3.
		/// </summary>
		Playing = 0x01,
		FullScreen = 0x02
	}

	public interface IScreenPlayer
	{
		bool Open(Uri source, System.Windows.Controls.UserControl playbackControl);
		void Close();
		event NotifyScreenPlayerState ScreenPlayerStateChanged;
	}
}
