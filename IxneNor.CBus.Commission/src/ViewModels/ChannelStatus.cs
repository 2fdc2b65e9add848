/*
 * Confirmation states for a channel; NotConfirmed is 0, so a newly created status starts
 * unconfirmed.
 */
namespace IxneNor.CBus.Commission.ViewModels;

public enum ChannelStatus
{
    NotConfirmed,
    ReadyToConfirm,
    Confirmed,
    LoadIncompatible,
    Error,
    NotConfirmedTestUnsuccessful
}
