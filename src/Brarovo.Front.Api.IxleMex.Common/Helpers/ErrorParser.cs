/*
 * Maps message keys to configured display texts and fills placeholders in them. Each error lookup
 * searches the current ExceptionSettings list by a case-insensitive name match and falls back to
 * the key itself. ChangeExceptionSettings swaps the settings in place, so later calls use the new
 * lists. External texts take a value for the {!} marker and internal texts one for the fetch-pause
 * marker. Retry texts get the attempt number and the limit substituted in two steps.
 */
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using System;
using System.Linq;

namespace Brarovo.Front.Api.IxleMex.Common.Helpers
{
    public class ErrorParser : IErrorParser
    {
        /// <summary>
        /// Replaced by ChangeExceptionSettings; it may be null, and each lookup then returns a
        /// fallback.
        /// </summary>
        private ExceptionSettings exceptionSettings;

        private const string tryCountText = "{TryCount}";
        private const string maxRetryGetDataFromIikoText = "{MaxRetryGetDataFromIiko}";
        private const string maxRetryGetDataText = "{MaxRetryGetData}";
        private const string infinityText = "бесконечно";
        private const string terminalText = "{!}";
        private const string iikoFetchPauseSecondsText = "{iikoDataFetchPauseSeconds}";

        public ErrorParser(ExceptionSettings exceptionSettings)
        {
            this.exceptionSettings = exceptionSettings;
        }

        public void ChangeExceptionSettings(ExceptionSettings newExceptionSettings)
        {
            this.exceptionSettings = newExceptionSettings;
        }

        public string GetExternalErrorText(string message, string substitutionValue = null)
        {
            // Missing settings or an empty external list return the key unchanged, skipping
            // substitution even when a value is given.
            if (exceptionSettings == null || exceptionSettings.ExternalException == null || !exceptionSettings.ExternalException.Any())
                return message;

            // A Name match in the current culture picks its Value; no match, or a null Value,
            // keeps the key itself as the text.
            var messageSetting = exceptionSettings.ExternalException.FirstOrDefault(exception => string.Equals(exception.Name, message, StringComparison.CurrentCultureIgnoreCase))?.Value ?? message;
            // Substitution needs both the marker and a non-whitespace value; e.g. "Offline {!}"
            // with "T1" becomes "Offline T1".
            if (messageSetting.Contains(terminalText) && !string.IsNullOrWhiteSpace(substitutionValue))
            {
                return SetUpTextInMask(messageSetting, terminalText, substitutionValue);
            }

            return messageSetting;
        }

        public string GetInternalErrorText(string message, string substitutionValue = null)
        {
            if (exceptionSettings == null || exceptionSettings.InternalException == null || !exceptionSettings.InternalException.Any())
                return message;

            var messageSetting = exceptionSettings.InternalException.FirstOrDefault(exception => string.Equals(exception.Name, message, StringComparison.CurrentCultureIgnoreCase))?.Value ?? message;
            // Internal texts use the fetch-pause marker instead of {!}; e.g. "Retry in
            // {iikoDataFetchPauseSeconds}s" with "30" gives "Retry in 30s".
            if (messageSetting.Contains(iikoFetchPauseSecondsText) && !string.IsNullOrWhiteSpace(substitutionValue))
            {
                return SetUpTextInMask(messageSetting, iikoFetchPauseSecondsText, substitutionValue);
            }

            return messageSetting;
        }

        public string GetRetryText(int tryCount = 0, int maxRetries = 0, bool retriesEnd = false)
        {
            // Without retry settings, both the in-progress and the end texts are empty.
            if (exceptionSettings == null || exceptionSettings.RetryText == null) return string.Empty;
            if (!retriesEnd)
            {   // Не конец попыток.
                var retryText = exceptionSettings.RetryText.RetryGetData;
                if (string.IsNullOrWhiteSpace(retryText)) return string.Empty;

                retryText = SetUpTextInMask(retryText, tryCountText, tryCount.ToString());

                // The from-Iiko placeholder wins when present, so a text holding both placeholders
                // gets only that one filled.
                var maxTryText = retryText.Contains(maxRetryGetDataFromIikoText) ? maxRetryGetDataFromIikoText : maxRetryGetDataText;
                // Zero means unlimited: tryCount 3 and maxRetries 0 turn
                // "{TryCount}/{MaxRetryGetData}" into "3/бесконечно".
                if (maxRetries == 0)
                {   // Бесконечные попытки
                    return SetUpTextInMask(retryText, maxTryText, infinityText);
                }

                return SetUpTextInMask(retryText, maxTryText, maxRetries.ToString());
            }  // Конец попыток.

            // The end text is returned as configured, with no placeholder filling, and may be
            // null.
            return exceptionSettings.RetryText.EndAttemptGetData;
        }


        /// <summary>
        /// Replaces every occurrence; a null value or an absent marker leaves the text as given.
        /// The text itself must not be null, since IndexOf is called on it.
        /// </summary>
        private string SetUpTextInMask(string text, string textToFind, string substitutionValue)
        {
            if (substitutionValue == null) return text;
            if (text.IndexOf(textToFind) == -1) return text;
            return text.Replace(textToFind, substitutionValue);
        }
    }
}
