/*
 * Records drawing operations as a singly linked list of PdfRenderNode commands for later playback.
 * Each recording method builds one node and copies into it the parts of the supplied
 * PdfRenderingGraphicsState that its command uses, such as matrices, color, alpha, pattern, blend
 * mode, soft mask and stroke settings. It then appends the node at tail, so walking from Head.Next
 * gives commands in call order. Path and image commands also store a bounding box in
 * LLX/LLY/URX/URY, and several commands pack option bits into Flags. The clip and
 * transparency-group methods also write back into the state they are given.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using System;
using System.ComponentModel;
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class RenderNodeRecorder
	{
		#region field(s)

		#region glb/ptns

		/// <summary>
		/// Sentinel node created in the constructor; it is never reassigned in this class, so
		/// recorded commands start at head.Next.
		/// </summary>
		protected PdfRenderNode head;
		/// <summary>
		/// Last node in the list. Every append sets tail.Next and then moves tail, so the list
		/// stays in call order.
		/// </summary>
		protected PdfRenderNode tail;
		#endregion //glb/ptns
		#endregion //field(s)
		/// <summary>
		/// Starts with one None node holding a default matrix, and head and tail point to it. An
		/// empty recording is therefore a list of just that sentinel.
		/// </summary>
		internal RenderNodeRecorder()
		{
			head = new PdfRenderNode(PdfRenderCommand.None);
			head.RenderingMatrix = new PdfMatrix();
			tail = head;
			userDataID = false;
		}
		#region properties(internal)

		internal PdfRenderNode Head
		{
			get { return head; }
		}

		internal PdfRenderNode Tail
		{
			get { return tail; }
		}

		#region glb/ptns
		protected bool userDataID;

		/// <summary>
		/// Read-only view of userDataID. In this class it is set only in the constructor, to false;
		/// it is protected, so derived classes can change it.
		/// </summary>
		internal bool ViewSymbol { get { return userDataID; } }
		#endregion //glb/ptns
		#endregion //properties(internal)

		#region methods(internal)
		/// <summary>
		/// Records the state at a save point. Only the stroke color space, color, alpha and pattern
		/// are stored, not the fill values, plus the blend mode, soft mask and the state's
		/// identifier.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void SaveGraphicsState(PdfRenderingGraphicsState state, PdfMatrix renderingMatrix)
		{
			var node = new PdfRenderNode(PdfRenderCommand.SaveGraphicsState);

			node.DisplayItem = state.Identifier;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;
			node.ColorSpace = state.StrokeColorSpace;
			node.Color = state.StrokeColor;
			node.Alpha = state.StrokeAlpha;
			node.Pattern = state.StrokePattern;
			node.BlendMode = state.BlendMode;
			node.SoftMask = state.SoftMask;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// Mirrors SaveGraphicsState field for field, recording the state that is current at the
		/// restore.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void RestoreGraphicsState(PdfRenderingGraphicsState state, PdfMatrix renderingMatrix)
		{
			var node = new PdfRenderNode(PdfRenderCommand.RestoreGraphicsState);

			node.DisplayItem = state.Identifier;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;
			node.ColorSpace = state.StrokeColorSpace;
			node.Color = state.StrokeColor;
			node.Alpha = state.StrokeAlpha;
			node.Pattern = state.StrokePattern;
			node.BlendMode = state.BlendMode;
			node.SoftMask = state.SoftMask;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// Stores only the CTM and blend mode; no rendering matrix is set on this node.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void SetBlendMode(PdfRenderingGraphicsState state)
		{
			var node = new PdfRenderNode(PdfRenderCommand.SetBlendMode);

			node.CTM = new PdfMatrix(state.CTM);

			node.BlendMode = state.BlendMode;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// The bounding box starts from the path's own box and grows by half the line width on each
		/// side, so the stroke's outer edge is included. Only the two opposite corners are then
		/// mapped through state.CTM, and min/max reorders them. Example: box (10,10)-(20,30) with
		/// width 4 becomes (8,8)-(22,32); under a CTM that scales by 2, it ends as (16,16)-(44,64).
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void StrokePath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix, bool flagged)
		{
			var node = new PdfRenderNode(PdfRenderCommand.StrokePath);

			path.CopyAction(ref node.LLX, ref node.LLY, ref node.URX, ref node.URY);
			double halfWidth = state.LineWidth / 2;
			node.LLX -= halfWidth;
			node.LLY -= halfWidth;
			node.URX += halfWidth;
			node.URY += halfWidth;
			var lowerLeft = state.CTM.TransformPoint(node.LLX, node.LLY);
			var upperRight = state.CTM.TransformPoint(node.URX, node.URY);
			node.LLX = Math.Min(lowerLeft.X, upperRight.X);
			node.LLY = Math.Min(lowerLeft.Y, upperRight.Y);
			node.URX = Math.Max(lowerLeft.X, upperRight.X);
			node.URY = Math.Max(lowerLeft.Y, upperRight.Y);


			node.DisplayItem = path;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;

			// Flags is set to 0x1 only when flagged; otherwise it keeps the node's initial value.
			if (flagged == true)
			{
				node.Flags = 0x1;
			}

			node.ColorSpace = state.StrokeColorSpace;
			node.Color = state.StrokeColor;
			node.Alpha = state.StrokeAlpha;

			node.Pattern = state.StrokePattern;

			node.StrokeCtx = new StrokeContext();
			node.StrokeCtx.Ctm = renderingMatrix;
			node.StrokeCtx.LineJoin = state.LineJoin;
			node.StrokeCtx.LineCap = state.LineCap;
			node.StrokeCtx.LineWidth = state.LineWidth;
			node.StrokeCtx.MiterLimit = state.MiterLimit;
			// Sn, Bn, IsDot, Toggle, Offset and Phase start at zero or false for each new node;
			// only the line style values come from state. The StrokeCtx matrix is the rendering
			// matrix, not the CTM.
			node.StrokeCtx.Sn = 0;
			node.StrokeCtx.Bn = 0;
			node.StrokeCtx.IsDot = false;
			node.StrokeCtx.DashPattern = state.DashPattern;
			node.StrokeCtx.DashPhase = state.DashPhase;
			node.StrokeCtx.Toggle = false;
			node.StrokeCtx.Offset = 0;
			node.StrokeCtx.Phase = 0;

			node.BlendMode = state.BlendMode;

			node.SoftMask = state.SoftMask;
			this.tail.Next = node;
			this.tail = node;
		}

		/// <summary>
		/// Same bounding-box mapping as StrokePath, but without the half-width padding, and uses
		/// the fill color, alpha and pattern.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void FillPath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix, PdfFillMode fillMode, bool flagged)
		{
			var node = new PdfRenderNode(PdfRenderCommand.FillPath);

			path.CopyAction(ref node.LLX, ref node.LLY, ref node.URX, ref node.URY);

			var lowerLeft = state.CTM.TransformPoint(node.LLX, node.LLY);
			var upperRight = state.CTM.TransformPoint(node.URX, node.URY);
			node.LLX = Math.Min(lowerLeft.X, upperRight.X);
			node.LLY = Math.Min(lowerLeft.Y, upperRight.Y);
			node.URX = Math.Max(lowerLeft.X, upperRight.X);
			node.URY = Math.Max(lowerLeft.Y, upperRight.Y);


			node.DisplayItem = path;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;
			node.ColorSpace = state.FillColorSpace;
			node.Color = state.FillColor;
			node.Alpha = state.FillAlpha;

			node.Pattern = state.FillPattern;

			node.BlendMode = state.BlendMode;

			node.SoftMask = state.SoftMask;

			// Flags is rebuilt from zero: +1 when flagged, +2 for PdfFillMode.Alternate. For
			// example, flagged with Alternate gives 3, and unflagged with any other mode gives 0.
			node.Flags = 0;
			if (flagged == true)
			{
				node.Flags = node.Flags + 1;
			}


			if (fillMode == PdfFillMode.Alternate)
			{
				node.Flags = node.Flags + 2;
			}

			this.tail.Next = node;
			this.tail = node;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void DeployClient(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix, PdfFillMode fillMode, bool flagged)
		{
		}

		/// <summary>
		/// Raises state.ClipDepth before recording, so the caller's state counts this clip. No
		/// bounding box is computed for clip nodes.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void ClipPath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix, PdfFillMode fillMode, bool flagged)
		{
			state.ClipDepth = state.ClipDepth + 1;

			var node = new PdfRenderNode(PdfRenderCommand.ClipPath);

			node.DisplayItem = path;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;
			node.ColorSpace = state.FillColorSpace;
			node.Color = state.FillColor;
			node.Alpha = state.FillAlpha;

			node.BlendMode = state.BlendMode;

			node.SoftMask = state.SoftMask;

			node.Flags = 0;


			if (fillMode == PdfFillMode.Alternate)
			{
				node.Flags = node.Flags + 0x2;
			}

			// Bit 0 marks flagged, and the low byte of state.ClippingToken goes into bits 24 to
			// 31. Example: token 0x1A5 keeps 0xA5, which becomes 0xA5000000; adding 1, and 2 for
			// Alternate, gives 0xA5000003.
			if (flagged == true)
			{
				node.Flags = node.Flags + 1;

				uint lowByte = (uint)(state.ClippingToken & 0xFF);
				node.Flags = node.Flags + (lowByte << 24);
			}

			this.tail.Next = node;
			this.tail = node;
		}

		/// <summary>
		/// Like ClipPath, but keeps the stroke color and a full StrokeContext so the clip can
		/// follow the stroked outline; it also raises state.ClipDepth.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void ClipStrokePath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix)
		{
			state.ClipDepth = state.ClipDepth + 1;

			var node = new PdfRenderNode(PdfRenderCommand.ClipStrokePath);

			node.DisplayItem = path;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;
			node.ColorSpace = state.StrokeColorSpace;
			node.Color = state.StrokeColor;
			node.Alpha = state.StrokeAlpha;


			node.StrokeCtx = new StrokeContext();
			node.StrokeCtx.Ctm = renderingMatrix;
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
			node.StrokeCtx.Phase = 0;

			node.BlendMode = state.BlendMode;

			node.SoftMask = state.SoftMask;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// Carries only the command and a default matrix; it reads no state.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void EndClip()
		{
			var node = new PdfRenderNode(PdfRenderCommand.EndClip);
			node.RenderingMatrix = new PdfMatrix();
			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// useStrokeAlpha picks the stroke alpha instead of the fill alpha. Flags gains 0x4 when
		/// flagged, added to whatever value the node already holds.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void FillShading(GraphicShading shading, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix, bool flagged, bool useStrokeAlpha)
		{
			var node = new PdfRenderNode(PdfRenderCommand.FillShading);

			node.DisplayItem = shading;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;
			node.Alpha = (useStrokeAlpha ? state.StrokeAlpha : state.FillAlpha);
			node.BlendMode = state.BlendMode;
			node.SoftMask = state.SoftMask;

			if (flagged == true)
			{
				node.Flags += 0x4;
			}

			this.tail.Next = node;
			this.tail = node;
		}

		/// <summary>
		/// Here CTM holds the image matrix and RenderingMatrix holds state.CTM, the reverse of the
		/// path methods.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void FillImage(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix imageMatrix)
		{
			var node = new PdfRenderNode(PdfRenderCommand.FillImage);

			node.DisplayItem = image;
			node.CTM = new PdfMatrix(imageMatrix);
			// Corners of the unit square (0,0), (1,0), (1,1) and (0,1) as x,y pairs; they are read
			// back from the same array after the transform.
			double[] corners = { 0, 0, 1, 0, 1, 1, 0, 1 };
			imageMatrix.TransformPoints(corners);

			// All four mapped corners are checked, so the box also holds under rotation. Example:
			// scale 100 by 50 with translation (10,20) maps the corners to (10,20), (110,20),
			// (110,70) and (10,70), giving the box (10,20)-(110,70).
			node.LLX = Math.Min(Math.Min(corners[0], corners[2]), Math.Min(corners[4], corners[6]));
			node.LLY = Math.Min(Math.Min(corners[1], corners[3]), Math.Min(corners[5], corners[7]));
			node.URX = Math.Max(Math.Max(corners[0], corners[2]), Math.Max(corners[4], corners[6]));
			node.URY = Math.Max(Math.Max(corners[1], corners[3]), Math.Max(corners[5], corners[7]));

			node.RenderingMatrix = new PdfMatrix(state.CTM);
			node.Alpha = state.FillAlpha;
			node.BlendMode = state.BlendMode;
			node.SoftMask = state.SoftMask;

			// Bit 0x10 is set on every image fill node, on top of any bits already present.
			node.Flags |= 0x0010;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// Stores only image, matrices, fill alpha, blend mode and soft mask; no color and no
		/// bounding box.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void ClipImageMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix imageMatrix)
		{
			var node = new PdfRenderNode(PdfRenderCommand.ClipImageMask);

			node.DisplayItem = image;
			node.CTM = new PdfMatrix(imageMatrix);
			node.RenderingMatrix = new PdfMatrix(state.CTM);
			node.Alpha = state.FillAlpha;
			node.BlendMode = state.BlendMode;
			node.SoftMask = state.SoftMask;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// DisplayItem becomes a two-item array, the image and then its mask.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void FillImageWithMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix imageMatrix)
		{
			// image.Image must be an ImageRenderingSurface. Otherwise the as-cast yields null and
			// the member access throws NullReferenceException. The mask is wrapped in a new
			// ImageRenderingSurface and GraphicImage.
			var maskImage = new GraphicImage(new Rendering.RenderingSurfaces.ImageRenderingSurface((image.Image as Rendering.RenderingSurfaces.ImageRenderingSurface).PixelProvider.Image.Mask, true));
			var node = new PdfRenderNode(PdfRenderCommand.FillImageWithMask);

			node.DisplayItem = new object[] { image, maskImage };
			node.CTM = new PdfMatrix(imageMatrix);
			node.RenderingMatrix = new PdfMatrix(state.CTM);

			node.Alpha = state.FillAlpha;

			node.BlendMode = state.BlendMode;

			node.SoftMask = state.SoftMask;


			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// Unlike ClipImageMask, this keeps the fill color space, color and pattern so the mask can
		/// be painted.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void FillImageMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix imageMatrix)
		{
			var node = new PdfRenderNode(PdfRenderCommand.FillImageMask);

			node.DisplayItem = image;
			node.CTM = new PdfMatrix(imageMatrix);
			node.RenderingMatrix = new PdfMatrix(state.CTM);
			node.ColorSpace = state.FillColorSpace;
			node.Color = state.FillColor;
			node.Alpha = state.FillAlpha;

			node.Pattern = state.FillPattern;

			node.BlendMode = state.BlendMode;

			node.SoftMask = state.SoftMask;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// Opens a pattern tile section. It should be followed by EndPatternTile for the same
		/// pattern.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void BeginPatternTile(GraphicPattern pattern, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix)
		{
			var node = new PdfRenderNode(PdfRenderCommand.BeginPatternTile);

			node.DisplayItem = pattern;
			node.CTM = new PdfMatrix(state.CTM);
			node.RenderingMatrix = renderingMatrix;
			node.SoftMask = state.SoftMask;

			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// Uses default matrices rather than the current state, since it takes no state.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void EndPatternTile(GraphicPattern pattern)
		{
			var node = new PdfRenderNode(PdfRenderCommand.EndPatternTile);

			node.RenderingMatrix = new PdfMatrix();
			node.DisplayItem = pattern;
			node.CTM = new PdfMatrix();
			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// DisplayItem pairs the path with the stroke or fill pattern. Flags is 0x8 for stroke and
		/// 0 for fill. StrokeCtx carries only line width and miter limit.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void RenderPattern(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix, bool stroke)
		{
			var node = new PdfRenderNode(PdfRenderCommand.RenderPattern);

			node.DisplayItem = new object[] { path, (!stroke ? state.FillPattern : state.StrokePattern) };
			node.RenderingMatrix = renderingMatrix;
			node.CTM = new PdfMatrix(state.CTM);
			node.Flags = (stroke ? 0x8U : 0U);

			node.StrokeCtx = new StrokeContext();
			node.StrokeCtx.LineWidth = state.LineWidth;
			node.StrokeCtx.MiterLimit = state.MiterLimit;
			node.Alpha = stroke ? state.StrokeAlpha : state.FillAlpha;
			node.SoftMask = state.SoftMask;

			this.tail.Next = node;
			this.tail = node;
		}

		/// <summary>
		/// Adds a node only when state.SoftMask is non-null. DisplayItem pairs the mask with the
		/// caller's values.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void BeginSoftMask(double[] values, PdfRenderingGraphicsState state)
		{
			if (state.SoftMask != null)
			{
				var node = new PdfRenderNode(PdfRenderCommand.BeginSoftMask);

				node.RenderingMatrix = new PdfMatrix();
				node.DisplayItem = new object[] { state.SoftMask, values };
				node.SoftMask = state.SoftMask;
				node.CTM = new PdfMatrix(state.CTM);
				tail.Next = node;
				tail = node;
			}
		}

		/// <summary>
		/// Same non-null check as BeginSoftMask; with no soft mask, neither call adds a node.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void EndSoftMask(PdfRenderingGraphicsState state)
		{
			if (state.SoftMask != null)
			{
				var node = new PdfRenderNode(PdfRenderCommand.EndSoftMask);

				node.RenderingMatrix = new PdfMatrix();
				node.DisplayItem = state.SoftMask;
				node.SoftMask = state.SoftMask;
				node.CTM = new PdfMatrix(state.CTM);
				tail.Next = node;
				tail = node;
			}
		}

		/// <summary>
		/// Unlike Begin/EndSoftMask, this always adds a node, even when state.SoftMask is null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void SetSoftMask(PdfRenderingGraphicsState state)
		{
			var node = new PdfRenderNode(PdfRenderCommand.SetSoftMask);

			node.RenderingMatrix = new PdfMatrix();
			node.DisplayItem = state.SoftMask;
			node.SoftMask = state.SoftMask;
			node.CTM = new PdfMatrix(state.CTM);
			tail.Next = node;
			tail = node;
		}

		/// <summary>
		/// The node is built first but appended only if a soft mask is present, or if the blend
		/// mode is neither Normal nor (PdfBlendMode)(-1). Otherwise the call adds nothing.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void BeginGroup(double[] values, PdfRenderingGraphicsState state)
		{
			bool needed = false;

			var node = new PdfRenderNode(PdfRenderCommand.BeginGroup);

			node.RenderingMatrix = new PdfMatrix();
			node.CTM = new PdfMatrix(state.CTM);
			node.SoftMask = state.SoftMask;
			node.DisplayItem = values;

			if (state.SoftMask != null)
			{
				node.SoftMask = state.SoftMask;
				needed = true;
			}

			if (state.BlendMode != PdfBlendMode.Normal)
			{
				if (state.BlendMode != (PdfBlendMode)(-1))
				{
					node.BlendMode = state.BlendMode;
					needed = true;
				}
			}

			if (needed == true)
			{
				tail.Next = node;
				tail = node;
			}
		}

		/// <summary>
		/// Applies the same test as BeginGroup, but to the state current at the end call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void EndGroup(PdfRenderingGraphicsState state)
		{
			bool needed = false;

			var node = new PdfRenderNode(PdfRenderCommand.EndGroup);

			node.RenderingMatrix = new PdfMatrix();
			node.SoftMask = state.SoftMask;
			node.CTM = new PdfMatrix(state.CTM);

			if (state.SoftMask != null)
			{
				node.SoftMask = state.SoftMask;
				needed = true;
			}

			if (state.BlendMode != PdfBlendMode.Normal && state.BlendMode != (PdfBlendMode)(-1))
			{
				node.BlendMode = state.BlendMode;
				needed = true;
			}

			if (needed == true)
			{
				tail.Next = node;
				tail = node;
			}
		}

		/// <summary>
		/// DisplayItem stores group, secondValues, firstValues in that order, the reverse of the
		/// parameter order.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void BeginTransparencyGroup(double[] firstValues, double[] secondValues, PdfRenderingGraphicsState state, PdfMatrix renderingMatrix, PdfTransparencyGroup group)
		{
			var node = new PdfRenderNode(PdfRenderCommand.BeginTransparencyGroup);

			node.DisplayItem = new object[] { group, secondValues, firstValues };

			node.RenderingMatrix = renderingMatrix;

			node.CTM = new PdfMatrix(state.CTM);
			node.Alpha = state.FillAlpha;
			node.BlendMode = state.BlendMode;
			node.SoftMask = state.SoftMask;

			this.tail.Next = node;
			this.tail = node;

			// After the node keeps the group's alpha, blend mode and soft mask, the state is reset
			// to alpha 1, Normal and no soft mask. Content recorded inside the group therefore
			// does not carry those values.
			state.FillAlpha = 1;
			state.StrokeAlpha = 1;
			state.BlendMode = PdfBlendMode.Normal;
			state.SoftMask = null;
		}

		/// <summary>
		/// Reads alpha, blend mode and soft mask from the state as it is at the end call. Both
		/// matrices are defaults.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal virtual void EndTransparencyGroup(PdfRenderingGraphicsState state, PdfTransparencyGroup group)
		{
			var node = new PdfRenderNode(PdfRenderCommand.EndTransparencyGroup);

			node.DisplayItem = group;
			node.RenderingMatrix = new PdfMatrix();
			node.CTM = new PdfMatrix();
			node.Alpha = state.FillAlpha;
			node.BlendMode = state.BlendMode;
			node.SoftMask = state.SoftMask;

			tail.Next = node;
			tail = node;
		}

		#endregion //methods(internal)
	}
}
