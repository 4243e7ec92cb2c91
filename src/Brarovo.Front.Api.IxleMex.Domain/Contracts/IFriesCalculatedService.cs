/*
 * Contract for fries planning state: it exposes the current fader value, its reset time and the
 * current service interval, builds a monitor view for a given time, and changes the visitor count
 * or moves to the next service plan, each change returning a bool.
 */
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.IikoWebModels;
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    public interface IFriesCalculatedService
    {
        decimal CurrentFader { get; }

        TimeSpan FaderResetTime { get; }

        Interval CurrentServiceInterval { get; }

        FriesMonitorView GetFriesMonitorView(DateTime currentTime);

        bool IcreaseVisitors();

        bool DecreaseVisitors();

        bool SetNextServicePlan(DateTime currentTime);

        bool HasWarning();

        string GetWarningMessage();
    }
}
