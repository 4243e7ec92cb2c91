/*
 * Result types for settings validation: SettingsErrorInfo keeps ErrorInfo entries, each tagged
 * with a TypeError, in separate Errors and Warnings lists, and SettingsCheckerStatus holds
 * validity flags and message lists.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.IxleMex.Common.Models
{
    public class SettingsErrorInfo
    {
        public enum TypeError
        {
            ParamIsNotFound = 0,
            ValueIsNotCorrect = 1,
            PropertyWarning = 2,
        }

        public class ErrorInfo
        {
            public string Message { get; set; }
            public TypeError Type { get; set; }
        }

        public List<ErrorInfo> Errors { get; set; }
        public List<ErrorInfo> Warnings { get; set; }

        /// <summary>
        /// Both lists are created here, so callers can Add and AddRange without null checks.
        /// </summary>
        public SettingsErrorInfo()
        {
            Errors = new List<ErrorInfo>();
            Warnings = new List<ErrorInfo>();
        }
    }

    public class SettingsCheckerStatus
    {
        public bool IsValide { get; set; }
        public bool IsWarning { get; set; }
        public List<string> ErrorMessages { get; set; } = new List<string>();
        public List<string> WarningMessages { get; set; } = new List<string>();
        public List<string> ErrorEventLog { get; set; } = new List<string>();
    }
}
