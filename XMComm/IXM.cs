/*
 * Defines the COM contracts for the library. IXMEvents is an IDispatch-only interface whose
 * methods carry the same notifications as the delegates, so late-bound clients can receive them.
 * IXM lists the properties and methods COM clients can call, each with a fixed DispId. The Guid
 * attributes give both interfaces stable identities for COM registration.
 */
using System;
using System.Runtime.InteropServices;


namespace XMComm
{
	/// <summary>
	/// IXM Events
	/// </summary>
	[Guid("F6D2AC1A-4D62-468d-BFD8-925ED83C1C1D"),InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IXMEvents
	{
		#region Events

		void XMEventPortOpened();
		void XMEventErrorRadioNotFound();

		void XMEventRadioNotActivated();
		void XMEventRadioReady();
		void XMEventRadioPoweredOff();
		void XMEventAntennaStatus(bool AntennaConnected);

		void XMEventChannelActive(int CurrentTunedChannel);

		void XMEventVBChannelChanged(int ChannelNumber,string ChannelData);

		void XMEventVBChannelData(int ChannelNumber,string ChannelData);

		void XMEventChannelInvalid();

		void XMEventCommError(string Message);

		void XMEventDebugMessage(string Message);

		void XMEventSID(string Message);

		void XMEventSignalStrength(int SatelliteSignal, int TerrestrialSignal);

		void XMEventVBSongChanged(int ChannelNumber, string SongInfo);

		void XMEventGenreList(string[] List);

		#endregion
	}

	/// <summary>
	/// IXM
	/// </summary>
	[Guid("093F201A-C097-4ecf-B503-D92224BC9EAB")]
	public interface IXM
	{
		#region Members

		/// <summary>
		/// Late-bound callers bind to these DispIds, so changing or reusing a number breaks clients
		/// that already exist.
		/// </summary>
		[DispId(1)]
		bool AutoSearch{get;set;}

		[DispId(2)]
		int ComPort{get;set;}

		[DispId(3)]
		int CurrentTunedChannel{get;}

		/// <summary>
		/// Write-only, so clients can turn debug mode on or off but cannot read it back.
		/// </summary>
		[DispId(4)]
		bool DebugMode{set;}

		[DispId(5)]
		bool IsMuted{get;}

		[DispId(6)]
		bool IsOpen{get;}

		[DispId(7)]
		bool IsPowered{get;}

		[DispId(8)]
		int LastChannelAvailable{get;}

		[DispId(9)]
		int LastTunnedChannel{get;}

		[DispId(10)]
		bool IsFetching{get;}

		[DispId(11)]
		void GetChannelInfo(int ChannelNumber, XM.Direction Direction);

		[DispId(12)]
		void GetGenreList();

		[DispId(13)]
		void GetSID();

		[DispId(14)]
		void GetSignalStrength();

		/// <summary>
		/// The command arrives as a hexadecimal string rather than as bytes.
		/// </summary>
		[DispId(15)]
		void InjectCommand(string CommandStringHex);

		[DispId(16)]
		void MuteOff();

		[DispId(17)]
		void MuteOn();

		[DispId(18)]
		void Open();

		[DispId(19)]
		void Close();

		[DispId(20)]
		void PowerOff();

		[DispId(21)]
		void PowerOn();

		/// <summary>
		/// A single byte used as a bit mask, so up to eight flags are set together in one call.
		/// </summary>
		[DispId(22)]
		void SetAutoMessages(byte AutoMessageBitMask);

		[DispId(23)]
		void StartFetch();

		[DispId(24)]
		void StopFetch();

		[DispId(25)]
		void TuneDown();

		[DispId(26)]
		void TuneToChannel(int ChannelNumber);

		[DispId(27)]
		void TuneUp();

		#endregion
	}
}
