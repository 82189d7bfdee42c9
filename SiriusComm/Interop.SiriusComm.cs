/*
 * Declares the COM contracts for a radio link. ISiriusEvents lists notification methods that carry
 * status, channel, signal and error data to a client. ISirius lists the properties and commands a
 * client calls to open, power, tune and query the device. The fixed GUIDs give each interface a
 * stable COM identity, so changing them breaks clients bound to the old identifiers.
 */
using System;
using System.Runtime.InteropServices;

namespace SiriusComm {

   /// <summary>
   /// InterfaceIsIDispatch exposes these methods only through IDispatch dispatch IDs, so COM
   /// clients must call them late-bound rather than through a vtable.
   /// </summary>
   [Guid("A6C8C034-6B19-454d-9389-B5324B27FFC8")]
   [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
   public interface ISiriusEvents {
      void SiriusEventAntennaStatus(Boolean AntennaConnected, Boolean AcquiringSignal, Boolean AcquiredSignal);
      void SiriusEventChannelActive(Int32 CurrentTunedChannel);
      /// <summary>
      /// Takes the same four parameters as SiriusEventVBChannelData below, so a handler can share
      /// its parsing between the two.
      /// </summary>
      void SiriusEventVBChannelChanged(Int32 ChannelNumber, byte ServiceID, byte ChannelGenreId, String ChannelData);
      void SiriusEventVBChannelData(Int32 ChannelNumber, byte ServiceID, byte ChannelGenreId, String ChannelData);
      void SiriusEventChannelInvalid();
      void SiriusEventChannelMapUpdate(String precentage);
      void SiriusEventChannelNotSubscribed();
      void SiriusEventCommError(String Message);
      void SiriusEventDateTime(String Message);
      void SiriusEventDebugMessage(String Message);
      void SiriusEventErrorRadioNotFound();
      void SiriusEventPortOpened();
      void SiriusEventRadioNotActivated();
      void SiriusEventRadioPoweredOff();
      void SiriusEventRadioReady();
      void SiriusEventSID(String SID);
      void SiriusEventSignalStrength(Int32 OverallSignal, Int32 SatelliteSignal, Int32 TerrestrialSignal);
      void SiriusEventVBSongChanged(Int32 ChannelNumber, String SongInfo);
      void SiriusEventSubscriptionChange();
      void SiriusEventFirmwareUpdate(String state);
      void SiriusEventFindRadioProgress(String progress);
   }

   /// <summary>
   /// With no InterfaceType attribute this interface takes the interop default, dual, so COM
   /// clients may bind early or late.
   /// </summary>
   [Guid("A670BA53-3510-4657-BC0D-6FF387B8233C")]
   public interface ISirius {
      Boolean AutoSearch { get; set; }
      void Close();
      Int32 ComPort { get; set; }
      /// <summary>
      /// DebugMode has only a setter, so callers can switch it but cannot read its state back.
      /// </summary>
      Boolean DebugMode { set; }
      void GetChannelInfo(Int32 ChannelNumber);
      void GetChannelInfoWithDirection(Int32 ChannelNumber, Sirius.Direction Direction);
      void GetChannelMap();
      /// <summary>
      /// GetCurrentTunedChannel, GetFirstChannel and GetLastChannel are read-only properties
      /// despite their Get names, so callers read them without parentheses.
      /// </summary>
      int GetCurrentTunedChannel { get; }
      void GetDateTime();
      Int32 GetFirstChannel { get; }
      Int32 GetLastChannel { get; }
      void GetSID();
      void GetSignalStrength();
      void InjectCommand(String CommandStringHex);
      Boolean IsMuted { get; }
      Boolean IsOpen { get; }
      Boolean IsPowered { get; }
      void MuteOff();
      void MuteOn();
      void Open();
      Boolean PortOpenSpecial { get; set; }
      void PowerOff();
      void PowerOn();
      Boolean QueueHasItems { get; }
      void SetAutoMessages(byte AutoMessageBitMask);
      void SetTimeZone(Sirius.TimeZones TimeZone, Boolean DaylightSavingsTime);
      Boolean TestIfChannelValid(Int32 ChannelNumber);
      void TuneDown();
      void TuneToChannel(Int32 ChannelNumber);
      void TuneToChannelViaServiceID(byte ServiceID);
      void TuneUp();
   }
}
