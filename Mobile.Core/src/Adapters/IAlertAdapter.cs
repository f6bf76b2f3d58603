/*
 * Declares update alerts: required, required by a given date, and available; only the required
 * alert lets its OS-upgrade text default to null.
 */
using System;

namespace Mobile.Core.Adapters;

public interface IAlertAdapter
{
    void ShowUpdateRequiredAlert(string nextVersionOsUpgrade = null);
    void ShowUpdateRequiredSoonAlert(DateTime updatedRequiredDate, string nextVersionOsUpgrade);
    void ShowUpdateAvailableAlert(string nextVersionOsUpgrade);
}
