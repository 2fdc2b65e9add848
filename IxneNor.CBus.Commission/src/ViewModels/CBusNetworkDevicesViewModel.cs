/*
 * Subclasses CBusDevicesViewModel without adding anything; its constructor only chains to the base
 * one, so every list, command and subscription comes from the base class.
 */
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class CBusNetworkDevicesViewModel : CBusDevicesViewModel
    {
        #region Network Device Properties

        #endregion Network Device Properties

        #region Commands

        #endregion Commands

        public CBusNetworkDevicesViewModel() : base()
        {
            #region Set Device Model Collection Binding

            #endregion Set Device Model Collection Binding
        }

        #region Execute

        #endregion Execute
    }
}
