using System;

namespace SiriusComm {

   /// <summary>
   /// Holds only the nested types that ISirius names; the radio component itself is not part of
   /// this code.
   /// </summary>
   public class Sirius {

      /// <summary>
      /// Which channel GetChannelInfoWithDirection reports: the one given, or the next one up or
      /// down from it.
      /// </summary>
      public enum Direction {
         Current,
         Up,
         Down
      }

      /// <summary>
      /// The time zones SetTimeZone takes.
      /// </summary>
      public enum TimeZones {
         Newfoundland,
         Atlantic,
         Eastern,
         Central,
         Mountain,
         Pacific,
         Alaska,
         Hawaii
      }
   }
}
