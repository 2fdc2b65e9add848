namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Reactive.Disposables;
    using System.Threading.Tasks;
    using IxneNor.CBus.Commission.Interfaces;
    using IxneNor.CBus.Core.Classes;
    using IxneNor.CBus.PropertyEditor;
    using IxneNor.CBus.Services;
    using IxneNor.CBus.Services.Interfaces.Queue;
    using ReactiveUI;
    using Splat;
    using static IxneNor.CBus.Core.Classes.DaliConstants;
    using static IxneNor.CBus.Language.DeploymentQueue;

    /// <summary>
    /// This job will deploy a DALI Line.
    /// </summary>
    public class SaveToNvmDaliJob : BaseDaliSessionJob
    {
        /// <summary>
        /// Variable holding the <see cref="Activity"/>.
        /// </summary>
        private string activity = null;

        /// <summary>
        /// Variable holding the title-prefix.
        /// </summary>
        private readonly string titleprefix;

        /// <summary>
        /// Variable holding the line name.
        /// </summary>
        private readonly string linename;

        /// <summary>
        /// Variable holding the title-extra.
        /// </summary>
        private readonly string titleextra;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveToNvmDaliJob"/> class.
        /// </summary>
        /// <param name="cgatesvc"><see cref="ICGateService"/>.</param>
        /// <param name="networksvc"><see cref="INetworkService"/>.</param>
        /// <param name="propertyeditorsvc"><see cref="IPropertyEditorService"/>.</param>
        /// <param name="prjname">Project Name.</param>
        /// <param name="networkaddr">Network Address.</param>
        /// <param name="deviceaddr">Device Address.</param>
        /// <param name="linenbr">Line Number.</param>
        /// <param name="linename">Line Name.</param>
        public SaveToNvmDaliJob(ICGateService cgatesvc, INetworkService networksvc, IPropertyEditorService propertyeditorsvc, string prjname, int networkaddr, int deviceaddr, int linenbr, string linename)
       : base(cgatesvc, networksvc, prjname, networkaddr, deviceaddr, linenbr)
        {
            Log.Trace("Entered constructor");

            if (cgatesvc == null)
                throw new ArgumentNullException("cgatesvc");

            if (networksvc == null)
                throw new ArgumentNullException("networksvc");

            if (propertyeditorsvc == null)
                throw new ArgumentNullException("propertyeditorsvc");

            if (prjname == null)
                throw new ArgumentNullException("prjname");

            // The line name is required; null throws here before Activity is formatted from it.
            this.linename = (linename ?? throw new ArgumentNullException(nameof(linename)));

            Activity = this.FormatActivity(linename);
        }

        /// <inheritdoc/>
        public override string Activity
        {
            get => this.activity;
            
            protected set => this.RaiseAndSetIfChanged(ref this.activity, value);
        }

        /// <inheritdoc/>
        protected override async Task RunSessionAsync(string sessionid)
        {
            Log.Trace("Entered (RunSessionAsync)");

            // Path is //project/network/p/device; the device address is used as the gateway's
            // position on the network.
            var address = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
            try // Catch Already in Progress
            {
                // Sent at low priority with immediate execution, so the save is not deferred by
                // the gateway.
                await cgateservice.SendDaliGatewaySaveToNvmCommandAsync(address, DaliExecMode.EXEC, CGate.CommandApi.CommandPriority.Low);
            }
            catch (CGate.CommandApi.CommandException ce)
            {
                // Only a server reply containing IN_PROGRESS, matched case-insensitively, is
                // absorbed. A null ServerMessage counts as no match and is rethrown. On a match
                // the job returns normally, so the queue marks it Completed and Message holds the
                // server text.
                if (ce.ServerMessage?.Contains("IN_PROGRESS", StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    Log.Error(ce);
                    Message = ce.ServerMessage;
                    return;
                }
                // Any other command error reaches the queue, which marks the job Failed.
                throw;
            }
        }

        /// <summary>
        /// Format the track DALI gateway job activity string.
        /// </summary>
        /// <param name="name">Device name.</param>
        /// <returns>Formatted activity string.</returns>
        private string FormatActivity(string name)
        {
            // Placeholder order is prefix, line name, then the fixed operation tag.
            return string.Format(Language.DeploymentQueue.Job_Activity_DeployDaliLine, titleprefix, name, "SAVE_TO_NVM");
        }
    }
}
