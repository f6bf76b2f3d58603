/*
 * Keyboard kinds; Alpha is zero, so it is the default.
 */
namespace Client.Core.BusinessLayer.FormLayer.ViewModels;

public enum KeyboardType
{
    Alpha,
    Numeric
}
