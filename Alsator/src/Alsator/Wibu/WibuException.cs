using System;

namespace Alsator.Wibu
{
    /// <summary>
    /// A WIBU CodeMeter related exception.
    /// </summary>
    class WibuException : System.Exception
    {
        /// <summary>
        /// The message is formatted immediately, so braces in messageFormat must match messageArgs
        /// or String.Format throws.
        /// </summary>
        public WibuException(string messageFormat, params object[] messageArgs)
            : base(String.Format(messageFormat, messageArgs))
        {
        }
    }
}
