/*
 * Holds one channel's row state for confirming dimming modes: name, mode, status text and flags
 * for the test and confirm actions. Setting CurrentChannelStatus raises its change and then maps
 * that status to a localized Status string. An observable passed to the constructor gates the test
 * and confirm actions: each value it pushes is stored, and both enabled properties are raised
 * again so bindings re-read them.
 */
using IxneNor.CBus.Models;
using ReactiveUI;
using IxneNor.CBus.Language;
using System;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
  public class ChannelModeStatusRowModel : BaseModel
  {
    private string channelname;
    public int ChannelIndex { get; set; }
    public string ChannelName
    {
      get => channelname;
      set => this.RaiseAndSetIfChanged(ref channelname, value);
    }

    private string dimmingmode;
    public string DimmingMode
    {
      get => dimmingmode;
      set => this.RaiseAndSetIfChanged(ref dimmingmode, value);
    }

    private string status;
    public string Status
    {
      get => status;
      private set => this.RaiseAndSetIfChanged(ref status, value);
    }

    private bool istestinprogress;
    public bool IsTestInProgress
    {
      get => istestinprogress;
      set => this.RaiseAndSetIfChanged(ref istestinprogress, value);
    }

    private bool istestenabled;
    public bool IsTestEnabled
    {
      // Reads false until the observable pushes true, whatever istestenabled holds.
      get => canperformoperations && istestenabled;
      set => this.RaiseAndSetIfChanged(ref istestenabled, value);
    }

    private bool isconfirmenabled;
    public bool IsConfirmEnabled
    {
      get => canperformoperations && isconfirmenabled;
      set => this.RaiseAndSetIfChanged(ref isconfirmenabled, value);
    }

    private ChannelStatus currentchannelstatus;
    public ChannelStatus CurrentChannelStatus
    {
      get => currentchannelstatus;
      set
      {
        this.RaiseAndSetIfChanged(ref currentchannelstatus, value);
        // Runs even when the value is unchanged; Status is then set to the same text and raises
        // nothing new.
        UpdateChannelStatusText();
      }
    }

    public bool IsConfirmed { get; set; }
    public int OverridenFlag { get; set; }

    public ChannelModeStatusRowModel(IObservable<bool> isOperationInProgress)
    {
      // With no observable the subscription is skipped and canperformoperations stays false, so
      // IsTestEnabled and IsConfirmEnabled always read false.
      if (isOperationInProgress == null)
        return;

      isOperationInProgress.Subscribe((x) =>
      {
        canperformoperations = x;
        // The setters raise only for their stored flag; these raises are needed because the
        // getters also depend on canperformoperations.
        this.RaisePropertyChanged(nameof(IsTestEnabled));
        this.RaisePropertyChanged(nameof(IsConfirmEnabled));
      });
    }

    private bool canperformoperations;

    private void UpdateChannelStatusText()
    {
      // A status with no case here leaves Status at its previous text.
      switch (CurrentChannelStatus)
      {
        case ChannelStatus.NotConfirmed:
          Status = Networks.ConfirmChannelDimmingMode_NotConfirmed;
          break;

        case ChannelStatus.ReadyToConfirm:
          Status = Networks.ConfirmChannelDimmingMode_ReadytoConfirm;
          break;

        case ChannelStatus.Confirmed:
          Status = Networks.ConfirmChannelDimmingMode_Confirmed;
          break;

        case ChannelStatus.LoadIncompatible:
          Status = Networks.ConfirmChannelDimmingMode_LoadIncompatible;
          break;

        case ChannelStatus.Error:
          Status = Networks.ConfirmChannelDimmingMode_Error;
          break;

        case ChannelStatus.NotConfirmedTestUnsuccessful:
          Status = Networks.ConfirmChannelDimmingMode_NotConfirmedTestUnsuccessful;
          break;
      }
    }
  }
}
