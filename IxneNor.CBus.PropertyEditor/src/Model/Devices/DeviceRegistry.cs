/*
 * Process-wide static lookup from a device type string to the group agent that handles it, with a
 * fallback entry stored under the key "DefaultGroupAgent". Entries stay until ClearGroupRegistry
 * empties the map.
 */
using System;
using IxneNor.CBus.Services.Interfaces;
using System.Collections.Generic;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
   public static class DeviceRegistry
   {
      #region Fields

      private static Dictionary<string, IDinRailOutputGroupAgent> groupsagents = new Dictionary<string, IDinRailOutputGroupAgent>();
      
      #endregion

      #region AddGroupAgent

      public static void RegisterGroupAgents(string transtype, IDinRailOutputGroupAgent agent)
      {
         if (transtype == null)
            throw new ArgumentNullException("Device Type must not be empty for registering a group agent");
         
         // Indexer assignment replaces any agent already registered for the same type instead of
         // throwing, and a null agent is stored as given.
         groupsagents[transtype] = agent;
      }

      #endregion

      #region GetGroupAgent

      /// <summary>
      /// Returns Default GroupAgent if the devicetype is not registered or null.
      /// </summary>
      /// <param name="devicetype"></param>
      /// <returns></returns>
      public static IDinRailOutputGroupAgent GetGroupAgents(string devicetype)
      {
         // A type registered with a null agent returns null here without falling back. An unknown
         // or null type yields the default agent if one is registered, otherwise null.
         if (devicetype != null && groupsagents.ContainsKey(devicetype))
         {
            return groupsagents[devicetype];
         }
         // Return the default group agent
         else if (groupsagents.ContainsKey("DefaultGroupAgent"))
         {
            return groupsagents["DefaultGroupAgent"];
         }

         return null;
      }

      #endregion

      #region CheckIfGroupAgentIsRegistered

      public static bool IsGroupAgentRegistered(string devicetype)
      {
         // Checks only the exact key, so a registered default agent does not count.
         if (string.IsNullOrEmpty(devicetype))
            return false;

         return groupsagents.ContainsKey(devicetype);
      }

      #endregion

      #region ClearRegistry

      public static void ClearGroupRegistry()
      {
         groupsagents.Clear();
      }

      #endregion
   }
}
