/*
 * Declares the status states for a DALI line's network and where the property editor takes its
 * data from.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Commission.Services;
using DynamicData;
using System.Windows.Automation.Peers;

namespace IxneNor.CBus.Commission.ViewModels;

public partial class DaliLineViewModel : BaseViewModel
{
    public enum NetworkStatusEnum
    {
        Closed,
        Opening,
        Open,
        Scanning,
        Unravelling,
        Scanned,
        Access,
        NotAccess
    }

    private enum PropertyEditorSource
    {
        None,
        Project,
        Network
    }
}
