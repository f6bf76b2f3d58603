/*
 * String constants naming the properties mobile forms accept. Each constant's value matches its
 * identifier, so callers get compiler-checked property names instead of loose literals.
 */
using System;
namespace Client.Core.BusinessLayer.Calculation;

/// <summary>
/// List of all acceptable named properties for mobile formzes
/// </summary>
public static class Properties
{
    public const string AuthorOnly = "AuthorOnly";
    public const string BackgroundColor = "BackgroundColor";
    public const string BorderColor = "BorderColor";
    public const string Color = "Color";
    public const string FieldState = "FieldState";
    public const string Required = "Required";
    public const string Value = "Value";
    public const string Visible = "Visible";
    public const string IsMissingRequiredField = "IsMissingRequiredField";

    /// <summary>
    /// Marked Obsolete, so any reference to Hidden draws a compiler warning.
    /// </summary>
    [Obsolete]
    public const string Hidden = "Hidden";
}
