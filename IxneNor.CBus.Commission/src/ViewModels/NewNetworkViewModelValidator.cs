/*
 * Validates the form for creating a new network with FluentValidation: name rules always apply,
 * and each When block adds the rules for the chosen interface type (serial, Ethernet or C-Bus).
 * Uniqueness is judged by a caller-supplied delegate, and serial-number checks go through the view
 * model, which also returns the error text. That text is held in a field between the predicate and
 * the message callback, so one validator instance carries state across a validation run.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Binding;
using FluentValidation;
using Newtonsoft.Json;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class NewNetworkViewModelValidator : AbstractValidator<NewNetworkViewModel>
    {
        /// <summary>
        /// Written by BeValidSerialNumber through the out parameter and read by
        /// GetSerialNuberErrorMessage. FluentValidation builds a rule's message only after its
        /// predicate fails, so the text shown belongs to whichever serial number field just failed.
        /// </summary>
        private string serialerrormessage;
        /// <summary>
        /// Must be assigned by the caller before validating. If it is left null, BeUniqueName
        /// returns false and every name fails the uniqueness rule.
        /// </summary>
        public Func<string, bool> IsUniqueNameFunc;

        public NewNetworkViewModelValidator()
        {
            RuleFor(x => x.NetworkName).NotEmpty().WithMessage(Explorer.Validation_NotEmpty);
            RuleFor(x => x.NetworkName).MaximumLength(32).WithMessage(Explorer.Validation_MaxLength);
            RuleFor(x => x.NetworkName).Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Explorer.Validation_NetworkName_AllowedCharacters);
            RuleFor(x => x.NetworkName).Must(BeUniqueName).WithMessage(Explorer.Validation_NetworkName_Unique);

            When(x => x.InterfaceType == InterfaceType.Serial, () =>
            {
                RuleFor(x => x.SerialDeviceType).NotEmpty().WithMessage(Explorer.Validation_NotEmpty);
                RuleFor(x => x.SerialPort).NotEmpty().WithMessage(Explorer.Validation_NotEmpty);
                RuleFor(x => x.SerialPort).Must(BeValidSerialPort).WithMessage(Explorer.Validation_SerialPort_AllowedCharacters);
            });

            When(x => x.InterfaceType == InterfaceType.Ethernet, () =>
            {
                RuleFor(x => x.EthernetDeviceType).NotEmpty().WithMessage(Explorer.Validation_NotEmpty);
                RuleFor(x => x.NetworkAddress).NotEmpty().WithMessage(Explorer.Validation_NotEmpty);
                // SecureLocal devices need a literal IPv4 address, while the next rule lets other
                // create types use a host name. When no Ethernet device type is chosen, neither
                // rule runs and only the NotEmpty rule on that field reports.
                RuleFor(x => x.NetworkAddress).Must(ValidationPredicates.BeValidIp4).When(x => (x.EthernetDeviceType != null) && (x.EthernetDeviceType.CreateType == CreateNetworkType.SecureLocal)).WithMessage(Explorer.Validation_IPv4);
                RuleFor(x => x.NetworkAddress).Must(ValidationPredicates.BeValidIp4OrHostName).When(x => (x.EthernetDeviceType != null) && (x.EthernetDeviceType.CreateType != CreateNetworkType.SecureLocal)).WithMessage(Explorer.Validation_IPv4orHost);
                RuleFor(x => x.NetworkPort).NotNull().WithMessage(Explorer.Validation_NotEmpty);
                RuleFor(x => x.NetworkPort).NotEmpty().WithMessage(Explorer.Validation_NotEmpty);
                // The port is checked as a number, and OverridePropertyName ties the error to
                // NetworkPort rather than to the converted expression. For example "8080" passes,
                // while "abc", "" and "70000" fail.
                RuleFor(x => NetworkPortAsNullableInt(x.NetworkPort)).InclusiveBetween(1, 65535).WithMessage(Networks.Validation_AddressInRange).OverridePropertyName(x => x.NetworkPort);
            });

            When(x => x.InterfaceType == InterfaceType.CBus, () =>
            {
                RuleFor(x => x.CbusDeviceType).NotEmpty().WithMessage(Explorer.Validation_NotEmpty);
                RuleFor(x => x.SelectedTransitNetworks).NotEmpty().WithMessage(Networks.Network_Add_TransitNetworkEmptyError);
                // An index of -1 means no network address is selected.
                RuleFor(x => x.SelectedNetworkAddressesIndex).GreaterThan(-1).WithMessage(Networks.Network_Add_NewNetworkAddressEmptyError);
                // The message is supplied as a callback rather than fixed text, because the view
                // model's validation decides the wording.
                RuleFor(x => x.CbusSerialNumberA).Must(BeValidSerialNumber).WithMessage(GetSerialNuberErrorMessage);
                RuleFor(x => x.CbusSerialNumberB).Must(BeValidSerialNumber).WithMessage(GetSerialNuberErrorMessage);
            });
        }

        private string GetSerialNuberErrorMessage(NewNetworkViewModel arg)
        {
            return serialerrormessage;
        }

        private bool BeValidSerialNumber(NewNetworkViewModel viewModel, string arg)
        {
            return viewModel.ValidateSerialNumber(arg, out serialerrormessage);
        }

        private bool BeUniqueName(string s)
        {
            return IsUniqueNameFunc?.Invoke(s) ?? false;
        }

        private bool BeValidSerialPort(string s)
        {
            return ValidationPredicates.BeValidForDBSET(s);
        }

        /// <summary>
        /// Never returns null: empty or non-numeric text maps to 65536, one above the allowed
        /// range, so the range rule fails on it instead of being skipped.
        /// </summary>
        public int? NetworkPortAsNullableInt(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (int.TryParse(value, out int result))
                {
                    return result;
                }
            }

            return 65536;
        }
    }
}
