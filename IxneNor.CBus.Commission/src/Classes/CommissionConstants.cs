/*
 * Holds shared string constants: the COPY_ names for project, network, application, group, level
 * and unit, a multiple-selection label, a brush key, and a load-type JSON file name. It also maps
 * each network creation type to its short text name.
 */
using System.Collections.Generic;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Classes;

public static class CommissionConstants
{
   public const string COPY_CBUS_PROJECT = "CBusProject";
   public const string COPY_CBUS_NETWORK = "CBusNetwork";
   public const string COPY_CBUS_APPLICATION = "CBusApplication";
   public const string COPY_CBUS_GROUP = "CBusGroup";
   public const string COPY_CBUS_LEVEL = "CBusLevel";
   public const string COPY_CBUS_UNIT = "CBusUnit";
   
   public const string MultipleSelection = "Multiple Selections";
   public const string SEErrorBrush = "SEErrorBrush";

   public const string ReferenceLoadTypeFileName = "DIMDDCustomLoadType.json";

   /// <summary>
   /// A CreateNetworkType value with no entry here makes the indexer throw; the casing of each name
   /// is kept as written.
   /// </summary>
   public static Dictionary<CreateNetworkType, string> NetworkTypes = new()
   {
      {CreateNetworkType.SERIAL, "serial"},
      {CreateNetworkType.CNI, "cni"},
      {CreateNetworkType.LORAX, "Lorax"},
      {CreateNetworkType.WISER, "Wiser"},
      {CreateNetworkType.BRIDGE, "bridge"}
   };
}
