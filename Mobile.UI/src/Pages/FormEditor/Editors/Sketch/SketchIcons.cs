/*
 * Supplies inline SVG icons as string constants. They are verbatim strings, so each doubled quote
 * becomes one quote in the markup. Most icons draw on a 22 by 22 view box and put a strokeColor
 * class on their strokes, and the pencil tip also has a fillColor class, so CSS aimed at those
 * classes can recolor them. Caret and Select have no such class and keep their own colors.
 */
namespace Mobile.UI.Pages.FormEditor.Editors.Sketch;

public class SketchIcons
{
    /// <summary>
    /// Uses a 1792-unit view box scaled down to 16px. It carries a caret class, has no stroke, and
    /// is drawn as one filled path.
    /// </summary>
    public const string Caret = @"<svg xmlns=""http://www.w3.org/2000/svg"" width=""16px"" height=""16px"" viewBox=""0 0 1792 1792"" class=""caret""><path d=""M1408 704q0 26-19 45l-448 448q-19 19-45 19t-45-19L403 749q-19-19-19-45t19-45 45-19h896q26 0 45 19t19 45z""></path></svg>";

    /// <summary>
    /// Draws a single outline path in a fixed black stroke. Its 23 by 27 view box is shown at 18 by
    /// 22, so it is scaled unevenly and differs from the 22 by 22 icons.
    /// </summary>
    public const string Select = @"<svg width=""18"" height=""22"" viewBox=""0 0 23 27"" fill=""none"" xmlns=""http://www.w3.org/2000/svg""><path d=""M21.0402 15.5258L1.47795 1.75224L4.5642 25.7062L11.1642 17.4285L21.0402 15.5258Z"" stroke=""black"" /></svg>";

    /// <summary>
    /// Made of three stroked shapes for the body plus a small filled polygon at the tip. Only the
    /// tip has the fillColor class, so a fill color reaches just that part.
    /// </summary>
    public const string Pencil = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""pencil""><path d=""M16.6590427,2.46447015 L17.3781645,1.74534835 C18.1871765,0.936336324 19.4456396,0.936336324 20.2546517,1.74534835 C21.0636637,2.55436037 21.0636637,3.81282352 20.2546517,4.62183554 L19.5355299,5.34095734"" id=""Shape"" stroke=""#000000"" stroke-width=""1.5"" class=""strokeColor""></path><path d=""M13.602775,4.53194532 L17.4680547,8.39722498"" id=""Shape"" stroke=""#000000"" stroke-width=""1.5"" class=""strokeColor""></path><polyline id=""Shape"" stroke=""#000000"" stroke-width=""1.5"" points=""6.32166681 19.6335031 5.60254501 16.397455 2.36649692 15.6783332"" class=""strokeColor""></polyline><polygon id=""Shape"" stroke=""#000000"" class=""strokeColor"" stroke-width=""1.5"" points=""6.05199614 19.9031738 1.10803377 20.8919662 2.09682625 15.9480039 16.1197013 1.9251288 20.0748712 5.88029869""></polygon><polygon id=""Shape"" fill=""#000000"" fill-rule=""nonzero"" points=""4.25419164 20.2627347 1.10803377 20.8919662 1.73726535 17.7458084"" class=""fillColor""></polygon></g></g></svg>";

    /// <summary>
    /// The group is rotated -45 degrees about the point (11.31, 8.44) and then shifted. This tilts
    /// the marker shape diagonally inside the 22 by 22 box.
    /// </summary>
    public const string Highlighter = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""chisel_tip_marker"" transform=""translate(11.313708, 8.435029) rotate(-45.000000) translate(-11.313708, -8.435029) translate(2.813708, 0.935029)"" stroke=""#000000"" stroke-width=""1.5"" class=""strokeColor""><polyline id=""XMLID_772_"" points=""10.3908653 0 5.39785208 5.06048633 3.576077 9.31129484 1.88924823 10.9981236 5.19543263 14.304308 6.8822614 12.6174792 11.1330699 10.7957042 16.1935562 5.80269099""></polyline><path d=""M7.28710031,3.1712381 L13.0223181,8.97392909"" id=""Shape"" stroke-linejoin=""round""></path><path d=""M5.39785208,5.06048633 L11.1330699,10.8631773"" id=""Shape"" stroke-linejoin=""round""></path><polyline id=""Shape"" points=""4.38575482 13.6970497 3.1712381 14.8440932 0.404838906 13.8994691 2.49650659 11.8078014""></polyline></g></g></svg>";

    /// <summary>
    /// Two stroked paths offset by (3, 3). One is vertical from (8,0) to (8,17) and one is
    /// horizontal from (0,0) to (16,0), forming a T shape.
    /// </summary>
    public const string Text = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""type"" transform=""translate(3.000000, 3.000000)"" stroke=""#000000"" stroke-width=""2"" class=""strokeColor""><path d=""M8,17 L8,0"" id=""Shape""></path><path d=""M0,0 L16,0"" id=""Shape""></path></g></g></svg>";

    /// <summary>
    /// Unlike the other stroked icons, its default stroke is #333333 rather than #000000. The
    /// strokeColor class can still override it.
    /// </summary>
    public const string FillColor = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""fill_color"" transform=""translate(1.000000, 1.000000)"" stroke=""#333333"" stroke-width=""1.5"" class=""strokeColor""><path d=""M15,9.97142857 L7.02857143,2 L0.514285714,8.51428571 C-0.171428571,9.2 -0.171428571,10.3142857 0.514285714,11 L6,16.4857143 C6.68571429,17.1714286 7.8,17.1714286 8.48571429,16.4857143 L15,9.97142857 Z"" id=""Shape""></path><path d=""M5,0 L7,2"" id=""Shape""></path><path d=""M19,18.3333333 C19,17.4166667 17.5,15 17.5,15 C17.5,15 16,17.4166667 16,18.3333333 C16,19.25 16.675,20 17.5,20 C18.325,20 19,19.25 19,18.3333333 Z"" id=""Shape""></path></g></g></svg>";

    /// <summary>
    /// A horizontal line from x 17.13 to 0 at y 5 plus a polyline chevron ending near x 17.5. The
    /// shift of (2, 6) centers it vertically.
    /// </summary>
    public const string Arrow = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""arrows_long_right"" transform=""translate(2.000000, 6.000000)"" stroke=""#000000"" stroke-width=""2"" class=""strokeColor""><path d=""M17.1320811,5 L0,5"" id=""Shape""></path><polyline id=""Shape"" points=""12.8373799 0 17.5097656 4.67238576 12.8373799 9.34477151""></polyline></g></g></svg>";

    /// <summary>
    /// A single diagonal from (0,15) to (15,0), shifted by (3, 3). It runs from (3,18) to (18,3) in
    /// the box.
    /// </summary>
    public const string Line = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""line"" transform=""translate(3.000000, 3.000000)"" stroke=""#000000"" stroke-width=""1.5"" class=""strokeColor""><path d=""M0,15 L15,0"" id=""Shape""></path></g></g></svg>";

    /// <summary>
    /// Radius 9 centered at (9,9), shifted by (2,2). It fills 2 to 20 on both axes, leaving a
    /// 2-unit margin.
    /// </summary>
    public const string Circle = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""circled"" transform=""translate(2.000000, 2.000000)"" stroke=""#000000"" stroke-width=""1.5"" class=""strokeColor""><circle id=""Oval"" cx=""9"" cy=""9"" r=""9""></circle></g></g></svg>";

    /// <summary>
    /// An 18 by 13 rectangle shifted by (2,4). It spans x 2 to 20 and y 4 to 17.
    /// </summary>
    public const string Rectangle = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""rectangle"" transform=""translate(2.000000, 4.000000)"" stroke=""#000000"" stroke-width=""1.5"" class=""strokeColor""><rect id=""Rectangle-path"" x=""0"" y=""0"" width=""18"" height=""13""></rect></g></g></svg>";

    /// <summary>
    /// The points (0,14), (8.5,0) and (17,14) are shifted by (2,4). The apex lands at (10.5,4) and
    /// the base at y 18.
    /// </summary>
    public const string Triangle = @"<svg width=""22px"" height=""22px"" viewBox=""0 0 22 22"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg""><g id=""Artboard"" stroke=""none"" stroke-width=""1"" fill=""none"" fill-rule=""evenodd""><g id=""triangle"" transform=""translate(2.000000, 4.000000)"" stroke=""#000000"" stroke-width=""1.5"" class=""strokeColor""><polygon id=""Shape"" points=""0 14 8.5 0 17 14""></polygon></g></g></svg>";
}
