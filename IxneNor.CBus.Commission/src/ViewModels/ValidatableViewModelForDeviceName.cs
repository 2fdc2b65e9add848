/*
 * Checks proposed device names and returns false with a localized message in errorMessage when a
 * check fails. The two public methods apply the same steps in the same order: not empty, a maximum
 * length (32 for device names, 28 for group device names), no forbidden characters, then
 * uniqueness. The first check that fails sets the message and returns, so only one error is
 * reported. Uniqueness fails on an exact match in the optional list, or when the dictionary's
 * values hold the name, the name plus "_PC" or the name plus "_SYS".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ValidatableViewModelForDeviceName:ValidatableViewModel
    {
        #region Device Name
        /// <summary>
        /// Validates the name of the device.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>
        ///   <c>true</c> if valid; <c>false</c> otherwise.
        /// </returns>
        public bool ValidateDeviceName(string value, out string errorMessage, IDictionary<string, string> DeviceNameList, List<string> existinguniquedevice = null)
        {
            errorMessage = string.Empty;

            // Null and "" both give the empty-name error; a name of only spaces passes this check.
            if (string.IsNullOrEmpty(value))
            {
                errorMessage = Language.PropertyEditor.ErrorEmptyDeviceName;
                return false;
            }

            // A 33-character name fails here, and its message is the localized text followed by
            // "32".
            if (value.Length > 32)
            {
                errorMessage = Language.PropertyEditor.ErrorChrLengthExceeded + 32.ToString();
                return false;
            }

            // Rejects a double quote, '#', or the two-character sequence "//"; a single '/' is
            // allowed.
            if (value.Contains("\"") || value.Contains(@"//") || value.Contains("#"))
            {
                errorMessage = Language.PropertyEditor.ErrorInvalidTxtFormat;
                return false;
            }

            // For example, "Kitchen" counts as a duplicate when a dictionary value is
            // "Kitchen_PC".
            var isduplicate = isDuplicateDevice(DeviceNameList, existinguniquedevice, value);
            if (isduplicate)
            {
                errorMessage = Language.PropertyEditor.ErrorUniqueDeviceName;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Validates the name of the device.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>
        ///   <c>true</c> if valid; <c>false</c> otherwise.
        /// </returns>
        public bool ValidateGroupDeviceName(string value, out string errorMessage, IDictionary<string, string> DeviceNameList, List<string> existinguniquedevice = null)
        {
            errorMessage = string.Empty;

            if (string.IsNullOrEmpty(value))
            {
                errorMessage = Language.PropertyEditor.ErrorEmptyDeviceName;
                return false;
            }

            // Same as ValidateDeviceName, except that the limit is 28 characters and the message
            // ends in "28".
            if (value.Length > 28)
            {
                errorMessage = Language.PropertyEditor.ErrorChrLengthExceeded + 28.ToString();
                return false;
            }

            if (value.Contains("\"") || value.Contains(@"//") || value.Contains("#"))
            {
                errorMessage = Language.PropertyEditor.ErrorInvalidTxtFormat;
                return false;
            }

            var isduplicate = isDuplicateDevice(DeviceNameList, existinguniquedevice, value);
            if (isduplicate)
            {
                errorMessage = Language.PropertyEditor.ErrorUniqueDeviceName;
                return false;
            }
            return true;
        }
        /// <summary>
        /// To check if device name is duplicate
        /// </summary>
        private bool isDuplicateDevice(IDictionary<string, string> devicename, List<string> existinguniquedevice, string CatalogueNumber)
        {
            try
            {
                // Matching against the list is exact and case-sensitive.
                if (existinguniquedevice != null)
                {
                    foreach (var device in existinguniquedevice)
                    {
                        if (device == CatalogueNumber)
                            return true;
                    }
                }
                // Only the dictionary's values are checked, never its keys. A null dictionary
                // makes the copy throw, and the catch below then returns false.
                var devices = new Dictionary<string, string>(devicename);
                return devices.ContainsValue(CatalogueNumber) || devices.ContainsValue(CatalogueNumber + "_PC") || devices.ContainsValue(CatalogueNumber + "_SYS");
            }
            catch(Exception)
            {
                // Any exception is treated as "not a duplicate", so the name passes this check.
                return false;
            }
        }
        #endregion // Device Name
    }
}
