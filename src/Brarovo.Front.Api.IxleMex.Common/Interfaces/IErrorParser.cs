/*
 * Contract for turning message keys and retry counters into display text, with settings that can
 * be swapped at runtime.
 */
using Brarovo.Front.Api.IxleMex.Common.Models;

namespace Brarovo.Front.Api.IxleMex.Common.Interfaces
{
    public interface IErrorParser
    {
        void ChangeExceptionSettings(ExceptionSettings newExceptionSettings);
        string GetInternalErrorText(string message, string substitutionValue = null);
        string GetExternalErrorText(string message, string substitutionValue = null);
        /// <summary>
        /// With these defaults, ErrorParser treats the limit as unlimited.
        /// </summary>
        string GetRetryText(int tryCount = 0, int maxRetries = 0, bool retriesEnd = false);
    }
}
