/*
 * Fetches the level records stored in the CGate database for one group and attaches them to the
 * matching group in the loaded project. The database query, the response mapping and the group
 * lookup run on the calling context, and only the final LoadLevels call is passed to the
 * dispatcher scheduler. The output group agents await this method and then call LookupLevel, so by
 * then the group's levels are in place.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Flurl;
using Flurl.Http;

using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

using Splat;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {
        #region INetworkService Members

        /// <summary>
        /// Loads the levels.
        /// </summary>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="applicationaddress">The application address.</param>
        /// <param name="groupaddress">The group address.</param>
        public async Task LoadLevelsForGroupAsync(int networkaddress, int applicationaddress, int groupaddress)
        {
            Log.Trace("Entered LoadLevelsForGroupAsync");
            try
            {
                CheckCGateConnection();

                // When the project is closed there is nothing to attach levels to, so the method
                // returns before it queries the database.
                if (projectservice.CurrentProject == null)
                {
                    Log.Trace("It is not necessary to load levels for the group as user decided to close the project");
                    return;
                }

                // Example path for project P, network 254, application 56 and group 3:
                // //P/Project/Network[Address=254]/Application[Address=56]/Group[Address=3]/Level.
                var levelArrayResponse = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[Address={groupaddress}]/Level");

                var levels = new Dictionary<string, Level>();

                MapResponseToLevels(levelArrayResponse, levels);

                var group = LookupGroup(networkaddress, applicationaddress, groupaddress);

                // If the group is not in the loaded model, the mapped levels are dropped without
                // an error.
                if (group != null)
                {
                    await Observable.Start(() => group.LoadLevels(levels), schedulerservice.Dispatcher);
                }
            }
            finally
            {
                Log.Trace("Exited LoadLevelsForGroupAsync");
            }
        }
        #endregion
    }
}
