using System;

namespace XMComm
{
	/// <summary>
	/// Holds only the nested types that IXM and the event delegates name; the radio component
	/// itself is not part of this code.
	/// </summary>
	public class XM
	{
		/// <summary>
		/// Which channel GetChannelInfo reports: the one given, or the next one up or down from it.
		/// </summary>
		public enum Direction
		{
			Current,
			Up,
			Down
		}

		/// <summary>
		/// A channel number and its text, as VBChannelDataParamsEvent passes them.
		/// </summary>
		public struct ChannelDataStructure
		{
			public int ChannelNumber;
			public string ChannelData;
		}

		/// <summary>
		/// A channel number and the song playing on it, as VBSongInfoDataParamsEvent passes them.
		/// </summary>
		public struct SongInfoDataStructure
		{
			public int ChannelNumber;
			public string SongInfo;
		}
	}
}
