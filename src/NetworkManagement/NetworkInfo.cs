/*
 * Plain data holders for network names and descriptions, gathered in a dictionary keyed by string.
 */
using System.Collections.Generic;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL.NetworkManagement
{
   public class NetworkInfoDetails
   {
      #region Constructors
      public NetworkInfoDetails()
      {

      }

      #endregion

      #region Properties
      public string NetworkName { get; set; }
      public string NetworkDescription { get; set; }
      #endregion
   }

   public class NetworkInfo
   {
      #region Properties

      /// <summary>
      /// Initialized empty so it can be read without being assigned first.
      /// </summary>
      public Dictionary<string, NetworkInfoDetails> networkInfo { get; set; } = new Dictionary<string, NetworkInfoDetails>();
      #endregion

   }
}
