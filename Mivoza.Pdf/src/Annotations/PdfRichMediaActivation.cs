/*
 * Wraps a rich media activation dictionary, either building a fresh one or taking an existing one,
 * and maps its Condition name and Configuration entry to typed properties. ActivationCondition
 * reads the dictionary on each call, while Configuration is cached in a field that its setter
 * keeps in step with the dictionary entry.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
  /// <summary>
  /// Represents the rich media activation associated with the rich media annotation.
  /// </summary>
  public class PdfRichMediaActivation
  {

    /// <summary>
    /// The underlying dictionary; every property reads from or writes to it, and internal callers
    /// reach it through CosDictionary.
    /// </summary>
    private PdfCosDictionary _cosDictionary;

    /// <summary>
    /// Cached wrapper for the Configuration entry; null when the wrapped dictionary held no
    /// dictionary under that key, or after null is assigned.
    /// </summary>
    private PdfRichMediaConfiguration _configuration;

    /// <summary>
    /// Construct new rich media activation.
    /// </summary>
    public PdfRichMediaActivation()
    {
      // The presentation defaults turn off the navigation pane, context click pass-through,
      // toolbar and transparency, and set Style to Embedded.
      var presentation = new PdfCosDictionary();
      presentation[PdfNames.NavigationPane] = PdfCosBoolean.False;
      presentation[PdfNames.PassContextClick] = PdfCosBoolean.False;
      presentation[PdfNames.Toolbar] = PdfCosBoolean.False;
      presentation[PdfNames.Transparent] = PdfCosBoolean.False;
      presentation[PdfNames.Style] = PdfNames.Embedded;

      _cosDictionary = new PdfCosDictionary();
      // A new activation starts with the XA condition, which the getter reports as
      // ExplicitActivation.
      _cosDictionary[PdfNames.Condition] = PdfNames.XA;
      _cosDictionary[PdfNames.Presentation] = presentation;
      _cosDictionary[PdfNames.Type] = PdfNames.RichMediaActivation;
    }

    /// <summary>
    /// Construct new rich media activation with provided parameters.
    /// </summary>
    internal PdfRichMediaActivation(PdfCosDictionary cosDictionary)
    {
      // A configuration entry is wrapped here; its instances look their assets up in an empty
      // collection, as the activation does not know the content's assets.
      _cosDictionary = cosDictionary;
      var cosConfiguration = cosDictionary[PdfNames.Configuration] as PdfCosDictionary;
      if (cosConfiguration != null)
      {
        _configuration = new PdfRichMediaConfiguration(cosConfiguration, new PdfRichMediaAssetCollection());
      }
    }

    internal PdfCosDictionary CosDictionary
    {
      get
      {
        return _cosDictionary;
      }
    }

    public PdfRichMediaActivationCondition ActivationCondition
    {
      get
      {
        PdfRichMediaActivationCondition condition = PdfRichMediaActivationCondition.ExplicitActivation;
        // The string from SelectSolution, called with the Condition key and "/XA", is matched
        // below; any other name, such as "/XY", leaves ExplicitActivation.
        var conditionNameValue = _cosDictionary.SelectSolution("/Condition", "/XA");
        switch (conditionNameValue)
        {
          case "/XA":
            condition = PdfRichMediaActivationCondition.ExplicitActivation;
            break;
          case "/PO":
            condition = PdfRichMediaActivationCondition.PageOpen;
            break;
          case "/PV":
            condition = PdfRichMediaActivationCondition.PageVisible;
            break;
        }

        return condition;
      }
      set
      {
        // A value outside the three cases leaves the stored Condition unchanged.
        switch (value)
        {
          case PdfRichMediaActivationCondition.ExplicitActivation:
            _cosDictionary[PdfNames.Condition] = PdfNames.XA;
            break;
          case PdfRichMediaActivationCondition.PageOpen:
            _cosDictionary[PdfNames.Condition] = PdfNames.PO;
            break;
          case PdfRichMediaActivationCondition.PageVisible:
            _cosDictionary[PdfNames.Condition] = PdfNames.PV;
            break;
        }
      }
    }

    public PdfRichMediaConfiguration Configuration
    {
      get
      {
        return _configuration;
      }
      set
      {
        _configuration = value;
        // The dictionary entry becomes the new configuration's BuildBuilder value, and a null
        // value writes null under the key.
        _cosDictionary[PdfNames.Configuration] = _configuration?.BuildBuilder;
      }
    }
  }
}
