/*
 * Lets the user pick a connection interface for a device group, fills in the address and HTTPS
 * port from that group, and enables an authenticate command once an address, a valid port, a
 * password and an interface are all present. The command reads the controller's swagger.json over
 * basic auth, checks the reported title against the supported lists and its version against a
 * minimum, then downloads the settings object into CBusSettings. Success sets
 * IsAuthenticatedSuccessfully and DialogResult; every failure path sets AuthenticationError and
 * shows an error dialog through the IDialogService resolved from Splat's locator. Changing
 * SelectedInterface overwrites IPAddress and HttpsPort, so edits to those last only until the next
 * interface change.
 */
using System;
using System.Linq;
using System.Reactive;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using Flurl.Http.Configuration;
using Flurl.Http;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using LanguageResources = IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class CBusControllerAuthenticationViewModel : ValidatableViewModel
    {
        private const string DEFAULT_USERNAME = "admin";
        private const int DEFAULT_HTTPS_PORT = 443;
        private ComboboxItemIntModel selectedinterface;
        private string ipaddress;
        /// <summary>
        /// Starting values used until an interface is selected; the temporary interface resets the
        /// port back to 443 and keeps the user name as set.
        /// </summary>
        private int? httpsport = DEFAULT_HTTPS_PORT;
        private string username = DEFAULT_USERNAME;
        private string password;
        private bool isauthenticatedsuccessfully;
        private string authenticationerror;
        private CBusDeviceGroup cbusdevicegroup;
        private IDialogService dialogservice;
        private bool dialogresult;
        /// <summary>
        /// Inclusive bounds shared by IsValidPort, which gates both the Authenticate command and
        /// which interfaces are enabled.
        /// </summary>
        private const int MIN_PORT_VALUE = 0;
        private const int MAX_PORT_VALUE = 65535;
        /// <summary>
        /// Compared case-insensitively with the title from swagger.json; a title found in none of
        /// the three lists is rejected, and a match in the AC or SHAC list makes IsShacAcDevice
        /// true.
        /// </summary>
        private string[] SUPPORTED_NAC_CONTROLLERS = { "5500NAC API", "LSS5500NAC API", "5500NAC2 API" };
        private string[] SUPPORTED_AC_CONTROLLERS = { "5500AC2 API" };
        private string[] SUPPORTED_SHAC_CONTROLLERS = { "5500SHAC API", "LSS5500SHAC API" };
        /// <summary>
        /// Passed with the reported version to DataHelper.VersionComparison; a negative result, or
        /// an empty reported version, rejects the controller.
        /// </summary>
        private const string CONTROLLER_MIN_API_VERSION = "1.2.1";

        /// <summary>
        /// Stays null until an attempt passes both checks and the settings request returns; a
        /// failed attempt leaves any earlier value in place.
        /// </summary>
        public CBusSettingsTag CBusSettings;

        /// <summary>
        /// Filled once by InitializeInterfaces; order matters because the first enabled entry
        /// becomes the initial selection.
        /// </summary>
        public IObservableCollection<ComboboxItemIntModel> Interfaces { get; private set; } = new ObservableCollectionExtended<ComboboxItemIntModel>();

        public ComboboxItemIntModel SelectedInterface
        {
            get
            {
                return selectedinterface;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedinterface, value);

                // Runs on every set, not only on change, so choosing the same interface again
                // still resets IPAddress and HttpsPort to the group's values.
                UpdateProperties();
            }
        }

        public string IPAddress
        {
            get
            {
                return ipaddress;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref ipaddress, value);
            }
        }

        public int? HttpsPort
        {
            get
            {
                return httpsport;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref httpsport, value);
            }
        }

        public string UserName
        {
            get
            {
                return username;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref username, value);
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref password, value);
            }
        }

        public bool IsAuthenticatedSuccessfully
        {
            get
            {
                return isauthenticatedsuccessfully;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref isauthenticatedsuccessfully, value);
            }
        }

        /// <summary>
        /// Replaced by a new client on each Authenticate run, bound to the base URL as it stands at
        /// that moment.
        /// </summary>
        public IFlurlClient HttpClient
        {
            get;
            set;
        }

        public string AuthenticationError
        {
            get
            {
                return authenticationerror;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref authenticationerror, value);
            }
        }

        public bool DialogResult
        {
            get
            {
                return dialogresult;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref dialogresult, value);
            }
        }

        public ReactiveCommand<Unit, Unit> Authenticate
        {
            get;
            private set;
        }

        public string ControllerName
        {
            get;
            private set;
        }

        public bool IsShacAcDevice
        {
            get;
            private set;
        }

        public CBusControllerAuthenticationViewModel(CBusDeviceGroup cBusDeviceGroup)
        {
            cbusdevicegroup = cBusDeviceGroup;
            dialogservice = Locator.Current.GetService<IDialogService>();

            InitializeInterfaces();

            // Must follow InitializeInterfaces; the setter fills IP and port through
            // UpdateProperties. If no entry is enabled this is null, no case matches, the IP stays
            // null and Authenticate stays disabled.
            SelectedInterface = Interfaces.FirstOrDefault(x => x.IsEnabled);

            // A command implicitly indicates some action from the user
            // it is the source of the command that determines TResult type, in this case Unit (ignored)
            var isValidCommand = this.WhenAnyValue(
                x => x.IPAddress,
                x => x.HttpsPort,
                x => x.Password,
                x => x.SelectedInterface,
                (ip, port, pw, selectedinterface) =>
                                        !string.IsNullOrEmpty(ip) &&
                                        IsValidPort(port) &&
                                        !string.IsNullOrEmpty(pw) &&
                                        selectedinterface != null);


            // Enabled only while the combined WhenAnyValue observable is true, which re-evaluates
            // whenever any of the four properties changes.
            Authenticate = ReactiveCommand.CreateFromTask(async _ =>
                                                                    {
                                                                        await ExecuteAuthenticate();
                                                                    }, isValidCommand);
        }


        /// <summary>
        /// Lifted comparisons on int? are false for null, so an empty port is invalid; 443 passes,
        /// 70000 fails.
        /// </summary>
        private bool IsValidPort(int? port)
        {
            return port >= MIN_PORT_VALUE && port <= MAX_PORT_VALUE;
        }

        private async Task ExecuteAuthenticate()
        {
            Log.Info("Entered ExecuteAuthenticate");

            // Cleared before each attempt so an earlier success does not linger if this one fails.
            IsAuthenticatedSuccessfully = false;
            HttpClient = new FlurlClient(GetBaseUrl())
                                                        .Configure(x =>
                                                                      x.HttpClientFactory = new UntrustedCertClientFactory());

            try
            {
                // Resolves against the base URL to .../api/swagger.json and sends the user name
                // and password as basic auth.
                NacControllerInfo info = await HttpClient
                                               .Request(GetInfoPathSegment())
                                               .WithBasicAuth(UserName, Password)
                                               .WithHeader("Content-Type", "application/json")
                                               .WithHeader("Accept", "application/json")
                                               .GetJsonAsync<NacControllerInfo>();

                // A null document or one without an Info block is treated as an unknown device,
                // reported with an empty device-type text.
                if (info?.Info != null)
                {
                    if (!SUPPORTED_NAC_CONTROLLERS.Any(x => x.Equals(info.Info.Title, StringComparison.OrdinalIgnoreCase))
                        && !SUPPORTED_AC_CONTROLLERS.Any(x => x.Equals(info.Info.Title, StringComparison.OrdinalIgnoreCase))
                        && !SUPPORTED_SHAC_CONTROLLERS.Any<string>(x => x.Equals(info.Info.Title, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The title is wrapped in quotes with a trailing space so it reads
                        // correctly when inserted into the localized message.
                        await ControllerDeviceTypeCheckFailed("\"" + info.Info.Title + "\" ");
                        return;
                    }

                    ControllerName = info.Info.Title;
                    // NAC titles leave this false.
                    IsShacAcDevice = SUPPORTED_AC_CONTROLLERS.Any(x => x.Equals(info.Info.Title, StringComparison.OrdinalIgnoreCase)) || SUPPORTED_SHAC_CONTROLLERS.Any<string>(x => x.Equals(info.Info.Title, StringComparison.OrdinalIgnoreCase));

                    // Runs after ControllerName and IsShacAcDevice are set, so those keep the
                    // values of a controller rejected here.
                    if (string.IsNullOrEmpty(info.Info.Version) || DataHelper.VersionComparison(CONTROLLER_MIN_API_VERSION, info.Info.Version) < 0)
                    {
                        await ControllerVersionCheckFailed();
                        return;
                    }
                }
                else
                {
                    await ControllerDeviceTypeCheckFailed("");
                    return;
                }

                // Reached only when both the title and version checks pass; uses the same client
                // and credentials.
                CBusSettings = await HttpClient
                                      .Request(CBusUtilities.GetCbusSettingPathSegment())
                                      .WithBasicAuth(UserName, Password)
                                      .WithHeader("Content-Type", "application/json")
                                      .WithHeader("Accept", "application/json")
                                      .GetJsonAsync<CBusSettingsTag>();
                IsAuthenticatedSuccessfully = true;
                // DialogResult is set only here; every failure path leaves it as it was.
                DialogResult = true;
            }
            catch (FlurlHttpException fex)
            {
                // Flurl raises this for non-success status codes and transport failures, so wrong
                // credentials end here with a fixed localized message rather than the server's
                // text.
                Log.Error(fex);
                AuthenticationError = LanguageResources.PropertyEditor.CBusControllerAuthentication_AuthenticationFailedMessage;
                await dialogservice.ShowCustomDialogAsync(

                                LanguageResources.PropertyEditor.CBusControllerAuthentication_Title,
                                LanguageResources.PropertyEditor.CBusControllerAuthentication_AuthenticationFailedCaption,
                                LanguageResources.PropertyEditor.CBusControllerAuthentication_AuthenticationFailedMessage,
                                new DialogButton[] { DialogButton.Ok },
                                DialogButton.Ok,
                                DialogType.Error
                                );
            }
            catch (Exception ex)
            {
                // Any other failure, such as a body that cannot be deserialized, shows the raw
                // exception message.
                Log.Error(ex);
                AuthenticationError = LanguageResources.PropertyEditor.CBusControllerAuthentication_AuthenticationFailedMessage;
                await dialogservice.ShowErrorDialogAsync(LanguageResources.PropertyEditor.CBusControllerAuthentication_AuthenticationFailedCaption, ex.Message);
            }

            // The early returns after a failed check skip this log line.
            Log.Info("Exit ExecuteAuthenticate");
        }

        private async Task ControllerVersionCheckFailed()
        {
            Log.Info("Entered ControllerVersionCheckFailed");
            AuthenticationError = LanguageResources.PropertyEditor.CBusControllerAuthentication_ControllerApiUpdateRequiredCaption;
            await dialogservice.ShowCustomDialogAsync(
                            LanguageResources.PropertyEditor.CBusControllerAuthentication_Title,
                            LanguageResources.PropertyEditor.CBusControllerAuthentication_ControllerApiUpdateRequiredCaption,
                            LanguageResources.PropertyEditor.CBusControllerAuthentication_ControllerApiUpdateRequiredMessage,
                            new DialogButton[] { DialogButton.Ok },
                            DialogButton.Ok,
                            DialogType.Error
                            );
            // Already false from the reset at the start of ExecuteAuthenticate; assigned again
            // after the dialog closes.
            IsAuthenticatedSuccessfully = false;
            Log.Info("Exit ControllerVersionCheckFailed");
        }

        private async Task ControllerDeviceTypeCheckFailed(string devicetype)
        {
            Log.Info("Entered ControllerDeviceTypeCheckFailed");
            AuthenticationError = LanguageResources.PropertyEditor.CBusControllerAuthentication_ControllerApiUpdateRequiredCaption;
            // The localized format takes the device-type text as argument 0 and the base URL as
            // argument 1.
            await dialogservice.ShowCustomDialogAsync(
                            LanguageResources.PropertyEditor.CBusControllerAuthentication_Title,
                            LanguageResources.PropertyEditor.CBusControllerAuthentication_IncorrectDevice,
                            string.Format(LanguageResources.PropertyEditor.CBusControllerAuthentication_IncorrectDeviceMessage, devicetype, GetBaseUrl()),
                            new DialogButton[] { DialogButton.Ok },
                            DialogButton.Ok,
                            DialogType.Error
                            );
            IsAuthenticatedSuccessfully = false;
            Log.Info("Exited ControllerDeviceTypeCheckFailed");
        }


        /// <summary>
        /// Relative path requested against the base URL to read the controller's title and version.
        /// </summary>
        private string GetInfoPathSegment()
        {
            return "swagger.json";
        }

        private string GetBaseUrl()
        {
            return $"https://{IPAddress}:{HttpsPort}/api";
        }

        private void InitializeInterfaces()
        {
            Log.Info("Entered InitializeInterfaces");

            // An interface is enabled only when the group has a non-empty address and a valid
            // port; a null group makes both checks fail through the null-conditional reads.
            Interfaces.Add(new ComboboxItemIntModel() { Name = LanguageResources.PropertyEditor.CBusControllerAuthentication_Interface_LocalTcpConnection, Value = (int)CBusControllerInterfaceType.LocalTcpConnection, IsEnabled = !string.IsNullOrEmpty(cbusdevicegroup?.LocalIpAddress) && IsValidPort(cbusdevicegroup?.LocalHttpsPort) });
            Interfaces.Add(new ComboboxItemIntModel() { Name = LanguageResources.PropertyEditor.CBusControllerAuthentication_Interface_RemoteTcpConnection, Value = (int)CBusControllerInterfaceType.RemoteTcpConnection, IsEnabled = !string.IsNullOrEmpty(cbusdevicegroup?.RemoteIpAddress) && IsValidPort(cbusdevicegroup?.RemoteHttpsPort) });
            Interfaces.Add(new ComboboxItemIntModel() { Name = LanguageResources.PropertyEditor.CBusControllerAuthentication_Interface_USBConnection, Value = (int)CBusControllerInterfaceType.USBConnection, IsEnabled = !string.IsNullOrEmpty(cbusdevicegroup?.UsbIpAddress) && IsValidPort(cbusdevicegroup?.LocalHttpsPort)});
            // IsEnabled is not set here, so this entry keeps whatever default ComboboxItemIntModel
            // gives it.
            Interfaces.Add(new ComboboxItemIntModel() { Name = LanguageResources.PropertyEditor.CBusControllerAuthentication_Interface_TemporaryTcpConnection, Value = (int)CBusControllerInterfaceType.TemporaryTcpConnection });

            Log.Info("Exited InitializeInterfaces");
        }

        private void UpdateProperties()
        {
            Log.Info("Entered UpdateProperties");
            // A null selection or a value matching no case leaves IPAddress and HttpsPort
            // unchanged.
            switch (SelectedInterface?.Value)
            {
                case (int)CBusControllerInterfaceType.LocalTcpConnection:
                    IPAddress = cbusdevicegroup.LocalIpAddress;
                    HttpsPort = cbusdevicegroup.LocalHttpsPort;
                    break;
                case (int)CBusControllerInterfaceType.RemoteTcpConnection:
                    IPAddress = cbusdevicegroup.RemoteIpAddress;
                    HttpsPort = cbusdevicegroup.RemoteHttpsPort;
                    break;
                case (int)CBusControllerInterfaceType.USBConnection:
                    IPAddress = cbusdevicegroup.UsbIpAddress;
                    HttpsPort = cbusdevicegroup.LocalHttpsPort;
                    break;
                // An empty address keeps Authenticate disabled until the user types one.
                case (int)CBusControllerInterfaceType.TemporaryTcpConnection:
                    IPAddress = string.Empty;
                    HttpsPort = DEFAULT_HTTPS_PORT;
                    break;
            }
            Log.Info("Exited UpdateProperties");
        }
    }

    public class UntrustedCertClientFactory : DefaultHttpClientFactory
    {
        public override HttpMessageHandler CreateMessageHandler()
        {
            return new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, certificate2, arg3, arg4) => true
            };
        }
    }
}
