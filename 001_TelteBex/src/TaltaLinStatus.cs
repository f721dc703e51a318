/*
 * Status codes passed to TaltaLin exceptions; Utility.GetMessageByLastErrorCode turns each one
 * into a message.
 */
using System;

namespace TelteBex
{
    public enum TaltaLinStatus
    {
        SUCCESS = 0,
        ARG_ERROR = -1,
        NotSupportedPlatform = -2,
        CryptographicException = -3,
        InvalidOperationException = -4,
        ArgumentException = -5,
        ArgumentOutOfRangeException = -6,
        NotSupportedException = -7,
        /// <summary>
        /// Raised when decrypted content lacks its Version or ProductID header.
        /// </summary>
        InvalidFileFormat = -8,
        UNKNOWN = -9999
    }
}
