using System;
using System.Collections.Generic;
using System.Linq;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using Splat;

namespace IxneNor.CBus.Commission.Classes;

/// <summary>
/// Each public check returns true only after showing its warning dialog; false means nothing is
/// blocked or there is no text for that operation.
/// </summary>
public class BlockingTasks : IBlockingTasks
{
    private INetworkService networkService;
    private ILiveNetworkService liveNetworkService;
    private IDeploymentQueueService deploymentQueueService;
    private IDialogService dialogService;
    
    public BlockingTasks()
    {
        // Splat returns null for an unregistered service, which fails only when a check first uses
        // it.
        networkService = Locator.Current.GetService<INetworkService>();
        liveNetworkService = Locator.Current.GetService<ILiveNetworkService>();
        deploymentQueueService = Locator.Current.GetService<IDeploymentQueueService>();
        dialogService = Locator.Current.GetService<IDialogService>();
    }
    /// <summary>
    /// Active jobs alone don't block: with no title and message for the operation, false is
    /// returned and no dialog is shown.
    /// </summary>
    public bool AreAnyActiveNetworkJobToComplete(BlockedOperations blockedOperation, int? networkAddress = null)
    {
        var isActiveNetworkJobExist = IsNetworkJobActive(blockedOperation, networkAddress);
        if (!isActiveNetworkJobExist) return false;
        var dialogTitleAndMessage = GetDialogTitleAndMessageForNetworkJob(blockedOperation);
        if(string.IsNullOrEmpty(dialogTitleAndMessage.Key) || string.IsNullOrEmpty(dialogTitleAndMessage.Value))
            return false;
        // The title comes from the pair's key and the body from its value.
        dialogService.ShowCustomDialog(dialogTitleAndMessage.Key, Language.DeploymentQueue.DeploymentActivitiesUnderway, dialogTitleAndMessage.Value, new[] { DialogButton.Ok }, DialogButton.Ok, DialogType.Warning, null);
        return true;
    } 
    
    /// <summary>
    /// Only CloseProject, SwitchProject, ExitApp and CreateProject have scan texts, so any other
    /// operation returns false even while scanning.
    /// </summary>
    public bool IsNetworkScanRunning(BlockedOperations blockedOperation)
    {
        if(IsNetworkScanRunning())
        {
            var dialogTitleAndMessage = GetDialogTitleAndMessageForScan(blockedOperation);
            if(string.IsNullOrEmpty(dialogTitleAndMessage.Key) || string.IsNullOrEmpty(dialogTitleAndMessage.Value))
                return false;
            dialogService.ShowCustomDialog(dialogTitleAndMessage.Key, Networks.NetworkScanUnderway, dialogTitleAndMessage.Value, new[] { DialogButton.Ok }, DialogButton.Ok, DialogType.Warning, null);
            return true;
        }
        return false;
    }

    public bool AreAnyNetworkInOpeningState(BlockedOperations blockedOperation)
    {
        // Counts networks whose state is Open; operations other than the four with texts return
        // false.
        bool isNetworkOpenedExist = networkService.ObservableNetworksCache.Items.Any(x => x.InterfaceState.Equals(NetworkInterfaceState.OPEN));
        if (!isNetworkOpenedExist) return false;
        var dialogTitleAndMessage = GetDialogTitleAndMessageForNetworkOpening(blockedOperation);
        if(string.IsNullOrEmpty(dialogTitleAndMessage.Key) || string.IsNullOrEmpty(dialogTitleAndMessage.Value))
            return false;
        dialogService.ShowCustomDialog(dialogTitleAndMessage.Key, Networks.OpenNetworkUnderway, dialogTitleAndMessage.Value, new[] { DialogButton.Ok }, DialogButton.Ok, DialogType.Warning, null);
        return true;
    }

    private bool IsNetworkJobActive(BlockedOperations blockedOperation, int? networkAddress)
    {
        // CloseNetwork is the only operation scoped to one network.
        switch (blockedOperation)
        {
            // CloseNetwork requires networkAddress, and a null one throws. Only the five listed
            // job types, active or pending, on that network count.
            case BlockedOperations.CloseNetwork: //only if the active job is about to the network which will be closed and job is not completed
                return deploymentQueueService.Jobs.Items.Any(x=>(x is ExtractCBusJob || x is DeployCBusJob || x is ExtractDaliLineJob || x is DeployDaliLineJob || x is SaveToNvmDaliJob) &&
                                                                (x.State == NetworkJobState.Running ||
                                                                 x.State == NetworkJobState.Pending) && x.IsInNetwork(networkAddress!.Value));
            case BlockedOperations.CloseProject: //if there is a Job Active or Pending, since it will also close any open networks
            case BlockedOperations.SwitchProject: //if there is a Job Active or Pending, since it will also close any open networks
            case BlockedOperations.ExitApplication: //if there is a Job Active or Pending, since it will also close any open networks
            case BlockedOperations.CreateProject://if there is a Job Active or Pending, since it will also close any open networks
            default:
                // By precedence, a pending job of any type counts, but an active one counts only
                // if it is one of the five listed types.
                return deploymentQueueService.Jobs.Items.Any(x =>
                    ((x is ExtractCBusJob || x is DeployCBusJob || x is ExtractDaliLineJob || x is DeployDaliLineJob || x is SaveToNvmDaliJob) && x.State == NetworkJobState.Running) ||
                    x.State == NetworkJobState.Pending);
        }
    }
    
    
    private KeyValuePair<string, string> GetDialogTitleAndMessageForNetworkJob(BlockedOperations blockedOperation)
    {
        switch (blockedOperation)
        {
            case BlockedOperations.CloseNetwork : //close of a specific network
                return new KeyValuePair<string, string>(Common.CloseNetwork, Language.DeploymentQueue.DeploymentQueueNetworkBlockedMessage);
            // Every operation but CloseNetwork shares the project-wide blocking message.
            case BlockedOperations.CloseProject : //close the project via open di
                return new KeyValuePair<string, string>(Common.CloseProject, Language.DeploymentQueue.DeploymentQueueBlockingMessage);
            case BlockedOperations.SwitchProject: //switch the open project(close and open)
                return new KeyValuePair<string, string>(Common.SwitchProject, Language.DeploymentQueue.DeploymentQueueBlockingMessage);
            case BlockedOperations.ExitApplication: //exit the app
                return new KeyValuePair<string, string>(Common.ExitApplication, Language.DeploymentQueue.DeploymentQueueBlockingMessage);
            case BlockedOperations.CreateProject ://creation of a new project or import or open
                return new KeyValuePair<string, string>(Common.CreateProject, Language.DeploymentQueue.DeploymentQueueBlockingMessage);
        }
        // The default pair has a null key and value, which the public checks read as "don't
        // block".
        return new KeyValuePair<string, string>();
    }
    
    private bool IsNetworkScanRunning()
    {
       // Networks without a live counterpart are skipped; Aborting still counts as running.
       var networkAddressList = networkService.ObservableNetworksCache.Items.Select(x => x.Address);
       foreach(var networkAddress in networkAddressList)
       {
           var liveNetwork = liveNetworkService.LookupLiveNetwork(networkAddress);
           if(liveNetwork != null)
           {
               if(liveNetwork.ScanStatus == NetworkScanStatus.InProgress || liveNetwork.ScanStatus == NetworkScanStatus.Cancelling)
               {
                   return true;
               }
           }
       }
       return false;
    }
    
    private KeyValuePair<string, string> GetDialogTitleAndMessageForScan(BlockedOperations blockedOperation)
    {
        switch (blockedOperation)
        {
            case BlockedOperations.CloseProject : //close the project via open di
                return new KeyValuePair<string, string>(Common.CloseProject, Networks.NetworkScanBlockingMessage);
            case BlockedOperations.SwitchProject: //switch the open project(close and open)
                return new KeyValuePair<string, string>(Common.SwitchProject, Networks.NetworkScanBlockingMessage);
            case BlockedOperations.ExitApplication: //exit the app
                return new KeyValuePair<string, string>(Common.ExitApplication, Networks.NetworkScanBlockingMessage);
            case BlockedOperations.CreateProject ://creation of a new project or import or open
                return new KeyValuePair<string, string>(Common.CreateProject, Networks.NetworkScanBlockingMessage);
        }
        return new KeyValuePair<string, string>();
    }
    
    private KeyValuePair<string, string> GetDialogTitleAndMessageForNetworkOpening(BlockedOperations blockedOperation)
    {
        switch (blockedOperation)
        {
            case BlockedOperations.CloseProject : //close the project
                return new KeyValuePair<string, string>(Common.CloseProject, Networks.OpenNetworkBlockingMessage);
            case BlockedOperations.SwitchProject: //switch the open project(close and open)
                return new KeyValuePair<string, string>(Common.SwitchProject, Networks.OpenNetworkBlockingMessage);
            case BlockedOperations.ExitApplication: //exit the app
                return new KeyValuePair<string, string>(Common.ExitApplication, Networks.OpenNetworkBlockingMessage);
            case BlockedOperations.CreateProject ://creation of a new project or import or open
                return new KeyValuePair<string, string>(Common.CreateProject, Networks.OpenNetworkBlockingMessage);
        }
        return new KeyValuePair<string, string>();
    }
}
