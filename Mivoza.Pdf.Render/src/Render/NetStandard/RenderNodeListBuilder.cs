/*
 * Builds a singly linked list of render nodes, one per drawing operation, for a later pass to
 * walk. The constructor creates a head node with command None, and lastNode tracks the tail. Each
 * append method creates a node, copies the values it needs from the graphics state, links the node
 * after lastNode and moves lastNode to it, so nodes keep the order of the calls. Begin and End
 * markers for clips, pattern tiles, soft masks, groups, transparency groups and Type 3 glyphs are
 * separate nodes, and nothing here checks that they pair up. GetPathOutline flattens a path into
 * an array of doubles and appends nothing.
 */
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Render.NetStandard {
internal class RenderNodeListBuilder {

/// <summary>
/// Head of the list, created with command None and never replaced; drawing nodes start at
/// rootNode.Next.
/// </summary>
protected PdfRenderNode rootNode;

/// <summary>
/// Tail of the list. Every append sets lastNode.Next and then advances lastNode, so it must never
/// be left pointing mid-list.
/// </summary>
protected PdfRenderNode lastNode;


/// <summary>
/// Starting with lastNode equal to rootNode makes the first appended node become rootNode.Next.
/// </summary>
internal RenderNodeListBuilder() {
rootNode = new PdfRenderNode(PdfRenderCommand.None);
rootNode.RenderingMatrix = new PdfMatrix();
lastNode = rootNode;
}


/// <summary>
/// Readers walk the list from here through Next; the head itself carries no drawing.
/// </summary>
internal PdfRenderNode RootNode {
get {
return rootNode;
}
}


internal PdfRenderNode LastNode {
get {
return lastNode;
}
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal double[] GetPathOutline(GraphicPath path, PdfGraphicsState state, PdfMatrix matrix, bool isStroke) {
// The tolerance is 0.3 device units expressed in user space; for example, a scale of 2 gives 0.15.
double scale = FileQueue.LoadMenu(matrix);
double  tolerance = 0.3 / scale;
DeviceEditor flattener = new DeviceEditor();
// Passes a box from -999999 to 999999 on both axes to the flattener before any path is added.
flattener.DetachBitmap(new BoundingBox(-999999, -999999, 999999, 999999));
if(isStroke) {
double lineWidth = state.LineWidth;
// Enforces a minimum stroke width in device units: with scale 2 and width 0.1, 0.1 × 2 = 0.2 is
// below 0.3, so the width becomes 1/2 = 0.5, which is one device unit.
if(lineWidth * scale < 0.3) {
lineWidth = 1.0 / scale;
}
// A null dash pattern and an empty one both take the solid branch; only a non-empty pattern goes
// through RebuildContext.
if(state.DashPattern != null && state.DashPattern.Length != 0) {
flattener.RebuildContext(path.Start, state, matrix, tolerance, lineWidth);
}
else {
flattener.SplitStore(path.Start, state, matrix, tolerance, lineWidth);
}
}
else {
// Fills ignore line width and the rest of the state and pass only the path, matrix and tolerance.
flattener.FormatMenuItem(path.Start, matrix, tolerance);
}
// OpenTreeNode runs before ReplaceBookmark is read, and the result is returned as a new array
// built by ToArray.
flattener.OpenTreeNode();
return flattener.ReplaceBookmark.ToArray();
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void StrokePath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix) {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.StrokePath);
// Writes the path's user-space bounds straight into the node's four corner fields by reference.
path.DetachBitmap(ref node.LLX, ref node.LLY, ref node.URX, ref node.URY);
// Widens the box by half the line width before transforming; a box of 0..10 with width 2 becomes
// -1..11.
double halfWidth = state.LineWidth / 2.0;
node.LLX -= halfWidth;
node.LLY -= halfWidth;
node.URX += halfWidth;
node.URY += halfWidth;
// Only two opposite corners are transformed, and Min/Max reorders them so LL stays below and left
// of UR when the CTM flips an axis.
PdfPoint lowerLeft = state.CTM.TransformPoint(node.LLX, node.LLY);
PdfPoint upperRight = state.CTM.TransformPoint(node.URX, node.URY);
node.LLX = System.Math.Min(lowerLeft.X, upperRight.X);
node.LLY = System.Math.Min(lowerLeft.Y, upperRight.Y);
node.URX = System.Math.Max(lowerLeft.X, upperRight.X);
node.URY = System.Math.Max(lowerLeft.Y, upperRight.Y);
node.DisplayItem = path;
// CTM gets a new PdfMatrix built from state.CTM, while RenderingMatrix holds the caller's matrix
// instance itself.
node.CTM = new PdfMatrix(state.CTM);
node.RenderingMatrix = matrix;
node.ColorSpace = state.StrokeColorSpace;
node.Color = state.StrokeColor;
node.Alpha = state.StrokeAlpha;
node.Pattern = state.StrokePattern;
// Line style comes from the state, but StrokeCtx.Ctm is the rendering matrix, not the CTM; the Sn,
// Bn, Offset, Phase, Toggle and IsDot fields all start at zero or false for each node.
node.StrokeCtx = new StrokeContext();
node.StrokeCtx.Ctm = matrix;
node.StrokeCtx.LineJoin = state.LineJoin;
node.StrokeCtx.LineCap = state.LineCap;
node.StrokeCtx.LineWidth = state.LineWidth;
node.StrokeCtx.MiterLimit = state.MiterLimit;
node.StrokeCtx.Sn = 0;
node.StrokeCtx.Bn = 0;
node.StrokeCtx.IsDot = false;
node.StrokeCtx.DashPattern = state.DashPattern;
node.StrokeCtx.DashPhase = state.DashPhase;
node.StrokeCtx.Toggle = false;
node.StrokeCtx.Offset = 0;
node.StrokeCtx.Phase = 0.0;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void FillPath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix, PdfFillMode fillMode, bool flag) {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillPath);
// The bounds are not widened, because a fill has no line width.
path.DetachBitmap(ref node.LLX, ref node.LLY, ref node.URX, ref node.URY);
PdfPoint lowerLeft = state.CTM.TransformPoint(node.LLX, node.LLY);
PdfPoint upperRight = state.CTM.TransformPoint(node.URX, node.URY);
node.LLX = System.Math.Min(lowerLeft.X, upperRight.X);
node.LLY = System.Math.Min(lowerLeft.Y, upperRight.Y);
node.URX = System.Math.Max(lowerLeft.X, upperRight.X);
node.URY = System.Math.Max(lowerLeft.Y, upperRight.Y);
node.DisplayItem = path;
node.CTM = new PdfMatrix(state.CTM);
node.RenderingMatrix = matrix;
node.ColorSpace = state.FillColorSpace;
node.Color = state.FillColor;
node.Alpha = state.FillAlpha;
node.Pattern = state.FillPattern;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
// Flags is a bit set: bit value 1 marks the flag argument and 2 marks the Alternate fill mode, so
// a flagged Alternate fill gives 3.
node.Flags = 0;
if(flag) {
node.Flags++;
}
if(fillMode == PdfFillMode.Alternate) {
node.Flags += 2;
}
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void ClipPath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix, PdfFillMode fillMode, bool flag) {
// Raises ClipDepth on the caller's state; EndClip does not lower it.
state.ClipDepth = state.ClipDepth + 1;
// Clip nodes get no bounding box, unlike stroke and fill nodes.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.ClipPath);
node.DisplayItem = path;
node.CTM = new PdfMatrix(state.CTM);
node.RenderingMatrix = matrix;
node.ColorSpace = state.FillColorSpace;
node.Color = state.FillColor;
node.Alpha = state.FillAlpha;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
node.Flags = 0;
// Same low bits as FillPath. When the flag is set, the low byte of state.RegisterToolbar also goes
// into bits 24 to 31: with 0x1A3, the flag set and Alternate mode, Flags = 2 + 1 + 0xA3000000 =
// 0xA3000003.
if(fillMode == PdfFillMode.Alternate) {
node.Flags += 2;
}
if(flag) {
node.Flags++;
uint level = (uint)((state.RegisterToolbar) & 0xFF);
node.Flags += (uint)(level << 24);
}
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void ClipStrokePath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix) {
// Also raises ClipDepth, and like ClipPath it records no bounds; it uses stroke colour and stroke
// style in place of the fill values.
state.ClipDepth = state.ClipDepth + 1;
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.ClipStrokePath);
node.DisplayItem = path;
node.CTM = new PdfMatrix(state.CTM);
node.RenderingMatrix = matrix;
node.ColorSpace = state.StrokeColorSpace;
node.Color = state.StrokeColor;
node.Alpha = state.StrokeAlpha;
node.StrokeCtx = new StrokeContext();
node.StrokeCtx.Ctm = matrix;
node.StrokeCtx.LineJoin = state.LineJoin;
node.StrokeCtx.LineCap = state.LineCap;
node.StrokeCtx.LineWidth = state.LineWidth;
node.StrokeCtx.MiterLimit = state.MiterLimit;
node.StrokeCtx.Sn = 0;
node.StrokeCtx.Bn = 0;
node.StrokeCtx.IsDot = false;
node.StrokeCtx.DashPattern = state.DashPattern;
node.StrokeCtx.DashPhase = state.DashPhase;
node.StrokeCtx.Toggle = false;
node.StrokeCtx.Offset = 0;
node.StrokeCtx.Phase = 0.0;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void EndClip() {
// A marker with no state; it closes the most recent clip only by its position in the list.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndClip);
node.RenderingMatrix = new PdfMatrix();
lastNode.Next = node;
lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void FillShading(GraphicShading shading, PdfRenderingGraphicsState state, PdfMatrix matrix, bool flag) {
// No colour or colour space is set; the shading object is the only colour source here.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillShading);
node.DisplayItem = shading;
node.CTM = new PdfMatrix(state.CTM);
node.RenderingMatrix = matrix;
node.Alpha = state.FillAlpha;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
// The flag adds 4 to Flags.
if(flag) {
node.Flags += 4;
}
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void FillImage(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix) {
// Image nodes swap the matrix roles: CTM holds the image matrix and RenderingMatrix is built from
// state.CTM.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillImage);
node.DisplayItem = image;
node.CTM = new PdfMatrix(matrix);
// The unit square's four corners, stored as x,y pairs, are transformed in place and the box spans
// all four. A matrix scaling by 100 and 50 and moving by (10, 20) gives 10..110 by 20..70.
double[] corners = new double[]{0,0,1,0,1,1,0,1};
matrix.TransformPoints(corners);
node.LLX = System.Math.Min(System.Math.Min(corners[0], corners[2]), System.Math.Min(corners[4], corners[6]));
node.LLY = System.Math.Min(System.Math.Min(corners[1], corners[3]), System.Math.Min(corners[5], corners[7]));
node.URX = System.Math.Max(System.Math.Max(corners[0], corners[2]), System.Math.Max(corners[4], corners[6]));
node.URY = System.Math.Max(System.Math.Max(corners[1], corners[3]), System.Math.Max(corners[5], corners[7]));
node.RenderingMatrix = new PdfMatrix(state.CTM);
node.Alpha = state.FillAlpha;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void ClipImageMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix) {
// Same matrix swap as FillImage, but no bounds are computed and ClipDepth is left unchanged.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.ClipImageMask);
node.DisplayItem = image;
node.CTM = new PdfMatrix(matrix);
node.RenderingMatrix = new PdfMatrix(state.CTM);
node.Alpha = state.FillAlpha;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void FillImageWithMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix) {
// Requires image.Image to be an ImageRenderingSurface: any other type makes the as-cast yield null
// and the member access throw. The mask found through its pixel provider is wrapped as a second
// GraphicImage.
GraphicImage maskImage = new GraphicImage(new ImageRenderingSurface((image.Image as ImageRenderingSurface).PixelProvider.Image.Mask, true));
PdfRenderNode  node = new PdfRenderNode(PdfRenderCommand.FillImageWithMask);
// The order is fixed: the image at index 0 and its mask at index 1.
node.DisplayItem = new object[]{image, maskImage};
node.CTM = new PdfMatrix(matrix);
node.RenderingMatrix = new PdfMatrix(state.CTM);
node.Alpha = state.FillAlpha;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void FillImageMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix) {
// Unlike FillImage, a mask node takes the fill colour, colour space and pattern, since the mask
// only supplies coverage.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillImageMask);
node.DisplayItem = image;
node.CTM = new PdfMatrix(matrix);
node.RenderingMatrix = new PdfMatrix(state.CTM);
node.ColorSpace = state.FillColorSpace;
node.Color = state.FillColor;
node.Alpha = state.FillAlpha;
node.Pattern = state.FillPattern;
node.BlendMode = state.BlendMode;
node.SoftMask = state.ExitAssistant;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void BeginPatternTile(GraphicPattern pattern, PdfRenderingGraphicsState state, PdfMatrix matrix) {
// Pairs with EndPatternTile, which carries the same pattern object but default matrices.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginPatternTile);
node.DisplayItem = pattern;
node.CTM = new PdfMatrix(state.CTM);
node.RenderingMatrix = matrix;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void EndPatternTile(GraphicPattern pattern) {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndPatternTile);
node.RenderingMatrix = new PdfMatrix();
node.DisplayItem = pattern;
node.CTM = new PdfMatrix();
lastNode.Next = node;
lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void RenderPattern(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix, bool isStroke) {
// Pairs the path with the fill pattern, or the stroke pattern when isStroke is true; Flags value 8
// marks the stroke case.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.RenderPattern);
node.DisplayItem = new object[]{path, (!isStroke ? state.FillPattern : (state.StrokePattern))};
node.RenderingMatrix = matrix;
node.CTM = new PdfMatrix(state.CTM);
node.Flags = isStroke ? (uint)8 : (uint)0;
// Only the line width and miter limit are filled into this stroke context.
node.StrokeCtx = new StrokeContext();
node.StrokeCtx.LineWidth = state.LineWidth;
node.StrokeCtx.MiterLimit = state.MiterLimit;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void BeginSoftMask(double[] bounds, PdfRenderingGraphicsState state) {
// Appends nothing when there is no soft mask. EndSoftMask makes the same test, so the markers pair
// only if ExitAssistant is null at both calls or set at both.
if(state.ExitAssistant != null) {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginSoftMask);
node.RenderingMatrix = new PdfMatrix();
node.DisplayItem = new object[]{state.ExitAssistant, bounds};
node.CTM = new PdfMatrix(state.CTM);
this.lastNode.Next = node;
this.lastNode = node;
}
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void EndSoftMask(PdfRenderingGraphicsState state) {
if(state.ExitAssistant != null) {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndSoftMask);
node.RenderingMatrix = new PdfMatrix();
node.DisplayItem = state.ExitAssistant;
node.CTM = new PdfMatrix(state.CTM);
lastNode.Next = node;
lastNode = node;
}
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void BeginGroup(double[] bounds, PdfRenderingGraphicsState state) {
// The node is appended only when a soft mask or a blend mode other than Normal is present. Normal
// and the enum default both count as no blend.
bool isNeeded = false;
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginGroup);
node.RenderingMatrix = new PdfMatrix();
node.CTM = new PdfMatrix(state.CTM);
node.DisplayItem = bounds;
if(state.ExitAssistant != null) {
node.SoftMask = state.ExitAssistant;
isNeeded = true;
}
if(state.BlendMode != PdfBlendMode.Normal && state.BlendMode != default(PdfBlendMode)) {
node.BlendMode = state.BlendMode;
isNeeded = true;
}
if(isNeeded) {
this.lastNode.Next = node;
this.lastNode = node;
}
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void EndGroup(PdfRenderingGraphicsState state) {
bool isNeeded = false;
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndGroup);
node.RenderingMatrix = new PdfMatrix();
node.CTM = new PdfMatrix(state.CTM);
if(state.ExitAssistant != null) {
node.SoftMask = state.ExitAssistant;
isNeeded = true;
}
if(state.BlendMode != PdfBlendMode.Normal && state.BlendMode != default(PdfBlendMode)) {
node.BlendMode = state.BlendMode;
isNeeded = true;
}
if(isNeeded) {
lastNode.Next = node;
lastNode = node;
}
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void BeginTransparencyGroup(double[] bounds, PdfRenderingGraphicsState state, PdfMatrix matrix, PdfTransparencyGroup group) {
// Records the group's current alpha and blend mode on the node before resetting them below.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginTransparencyGroup);
node.DisplayItem = new object[]{group, bounds};
node.BlendMode = state.BlendMode;
node.RenderingMatrix = matrix;
node.CTM = new PdfMatrix(state.CTM);
node.Alpha = state.FillAlpha;
this.lastNode.Next = node;
this.lastNode = node;
// Resetting the state means nodes added inside the group do not carry the group's alpha and blend
// mode again. EndTransparencyGroup does not restore them.
state.FillAlpha = 1.0;
state.StrokeAlpha = 1.0;
state.BlendMode = PdfBlendMode.Normal;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void EndTransparencyGroup() {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndTransparencyGroup);
node.RenderingMatrix = new PdfMatrix();
node.CTM = new PdfMatrix();
lastNode.Next = node;
lastNode = node;
}


internal virtual void RenderType3Text(PdfRenderingGraphicsState state, PdfMatrix matrix) {
// DisplayItem is a three-element array taken from the state members shown; fill colour and alpha
// come along for the glyphs.
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.RenderType3Text);
node.RenderingMatrix = matrix;
node.CTM = new PdfMatrix(state.CTM);
node.DisplayItem = new object[]{state.DisableReference.ExtractDirectory.DetachBitmap, state.SortImage, state.RegisterDomain};
node.ColorSpace = state.FillColorSpace;
node.Color = state.FillColor;
node.Alpha = state.FillAlpha;
this.lastNode.Next = node;
this.lastNode = node;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual int BeginType3Glyph(PdfStream glyphStream, PdfRenderingGraphicsState state, PdfMatrix matrix, PdfMatrix glyphMatrix) {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginType3Glyph);
node.RenderingMatrix = matrix;
node.CTM = new PdfMatrix(state.CTM);
node.DisplayItem = new object[]{glyphStream, state.FontDictionary, glyphMatrix};
node.ColorSpace = state.FillColorSpace;
node.Color = state.FillColor;
node.Alpha = state.FillAlpha;
this.lastNode.Next = node;
this.lastNode = node;
return 0;
}


[EditorBrowsable(EditorBrowsableState.Never)]
internal virtual void EndType3Glyph(GlyphDisplayContext context) {
PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndType3Glyph);
node.RenderingMatrix = new PdfMatrix();
node.CTM = new PdfMatrix();
node.DisplayItem = context;
lastNode.Next = node;
lastNode = node;
}
}
}
