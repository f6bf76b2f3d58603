/*
 * Horizontal field alignment; Left is zero, so it is the default.
 */
namespace Client.Core.Enums;

public enum FieldAlignment
{
    Left,
    Center,
    Right
}
