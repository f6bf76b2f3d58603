namespace Client.Core.ServiceAccessLayer;

/// <summary>
/// Specifies the different types of devices we utilize
/// </summary>
public enum DeviceType
{
    /// <summary>
    /// Only these two device form factors are distinguished anywhere this enum is used.
    /// </summary>
    Phone,
    Tablet,
}
