/*
 * Exception for a failed firmware upgrade. Besides the usual message and inner exception, it can
 * carry a numeric Result and an optional ExitCode.
 */
using System;

namespace IxneNor.CBus.Core.Exceptions
{
    public class FirmwareUpgradeException : Exception
    {
        public FirmwareUpgradeException() : base()
        {
            ExitCode = null;
        }

        public FirmwareUpgradeException(string message) : base(message)
        {
        }

        public FirmwareUpgradeException(string message, Exception inner) : base(message, inner)
        {
        }

        public FirmwareUpgradeException(string message, int result) : base(message)
        {
            Result = result;
        }

        public FirmwareUpgradeException(string message, int result, int exitcode) : base(message)
        {
            ExitCode = exitcode;
            Result = result;
        }

        /// <summary>
        /// Stays null unless the three-argument constructor or the setter assigns it.
        /// </summary>
        public int? ExitCode { get; set; }

        /// <summary>
        /// Defaults to 0 when a constructor without a result is used.
        /// </summary>
        public int Result { get; set; }
    }
}
