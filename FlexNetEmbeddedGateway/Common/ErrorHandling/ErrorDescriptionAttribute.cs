/*
 * Attribute that attaches a descriptive text to any kind of target; the status code enum uses it
 * to pair each numeric code with a message.
 */
using System;
using System.Linq;

namespace FlexNetEmbeddedGateway.Common.ErrorHandling
{
    [AttributeUsage(AttributeTargets.All)]
    public class ErrorDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Starts empty, but the only constructor always overwrites it with the given text, even
        /// when that text is null.
        /// </summary>
        private string errorDescription = string.Empty;

        public ErrorDescriptionAttribute(string description)
        {
            ErrorDescription = description;
        }

        public string ErrorDescription
        {
            get { return errorDescription; }
            set { errorDescription = value; }
        }
    }
}
