/*
 * Declares the delegate types for the library's events. Each is marked ComVisible(false) so COM
 * clients do not see it, and the IXMEvents interface serves COM clients instead.
 */
using System;
using System.Runtime.InteropServices;

namespace XMComm
{
	#region Events and Delegate declarations

	[ComVisible(false)]
	public delegate void NoParamsEvent();

	[ComVisible(false)]
	public delegate void AntennaStatusParamsEvent(bool AntennaConnected);

	[ComVisible(false)]
	public delegate void ChannelParamsEvent(int CurrentTunedChannel);

	/// <summary>
	/// The VB variants pass a channel number plus text, while their counterparts pass a structure
	/// by reference.
	/// </summary>
	[ComVisible(false)]
	public delegate void VBChannelDataParamsEvent(int ChannelNumber, string ChannelData);

	[ComVisible(false)]
	public delegate void ChannelDataParamsEvent(ref XM.ChannelDataStructure ChannelData);

	[ComVisible(false)]
	public delegate void VBSongInfoDataParamsEvent(int ChannelNumber, string SongInfo);

	[ComVisible(false)]
	public delegate void SongInfoDataParamsEvent(ref XM.SongInfoDataStructure SongInfo);


	[ComVisible(false)]
	public delegate void StringParamsEvent(string Message);

	[ComVisible(false)]
	public delegate void StringArrayParamsEvent(string[] List);

	[ComVisible(false)]
	public delegate void SignalParamsEvent(int SatelliteSignal, int TerrestrialSignal);

	#endregion
}
