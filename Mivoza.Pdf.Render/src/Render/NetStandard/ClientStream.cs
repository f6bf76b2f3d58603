/*
 * Decodes TrueType glyph outlines from a glyph data stream, located through a table of record
 * offsets, into GraphicPath contours on a GlyphDefinition. ViewLine is the entry point. It finds
 * the record, picks simple or composite decoding from the contour count, and then gives every
 * resulting path a scale matrix of 1/AttachMenuItem. Simple records are decoded by
 * UnregisterStream, which hands the points to UnregisterResource to build a path. Composite
 * records go through AddStore, which calls UnregisterStream once per component with that
 * component's matrix. Every method shares one stream position and one scratch buffer, so each
 * decode seeks to its own offset before it reads.
 */
using System;
using System.IO;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Services;
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class ClientStream
	{
		/// <summary>
		/// Scratch buffer passed to every PdfNumberReader call that takes one; all methods share
		/// it.
		/// </summary>
		private byte[] idLength;

		/// <summary>
		/// Font source: OpenIcon holds record offsets, with entry n+1 marking where record n ends.
		/// BatchBuildResource is the stream those offsets index, and AttachMenuItem divides
		/// coordinates in the final scale.
		/// </summary>
		private ActivityAttribute parentGenerator;

		internal ClientStream(ActivityAttribute idLength)
		{
			parentGenerator = idLength;
			this.idLength = new byte[32];
		}

		/// <summary>
		/// Returns the outline of glyph idLength. An out-of-range index, missing offsets, a record
		/// of 10 bytes or fewer, or any exception all yield an empty GlyphDefinition.
		/// </summary>
		internal GlyphDefinition ViewLine(int idLength)
		{
			GlyphDefinition dataDefinitionGlyph = new GlyphDefinition();
			try
			{
				// The index must leave room for the next offset, because a record's length is the
				// difference between two neighbouring offsets.
				if (idLength >= 0 && parentGenerator.OpenIcon != null && idLength < parentGenerator.OpenIcon.Length - 1)
				{
					int glyphOffset = parentGenerator.OpenIcon[idLength];
					// A record of 10 bytes or fewer holds at most the contour count and four
					// header values, so it has no outline.
					if (parentGenerator.OpenIcon[idLength + 1] - glyphOffset > 10)
					{
						parentGenerator.BatchBuildResource.Seek((long)parentGenerator.OpenIcon[idLength], SeekOrigin.Begin);
						short contourCount = PdfNumberReader.ReadShort(parentGenerator.BatchBuildResource, this.idLength);
						PdfMatrix scaleMatrix = new PdfMatrix(1.0 / parentGenerator.AttachMenuItem, 0.0, 0.0, 1.0 / parentGenerator.AttachMenuItem, 0.0, 0.0);
						// A positive count means a simple glyph; any other count, zero included,
						// is read as a composite.
						if (contourCount > 0)
						{
							parentGenerator.BatchBuildResource.Seek(-2L, SeekOrigin.Current);
							UnregisterStream(idLength, dataDefinitionGlyph, null);
						}
						else
						{
							// The stream now sits just past the count, which is where AddStore
							// starts reading.
							AddStore(dataDefinitionGlyph);
						}
						// Scaling happens only after all contours, component ones included, are
						// collected, so component matrices act in font units. With AttachMenuItem
						// 2048, each path gets the matrix (1/2048, 0, 0, 1/2048, 0, 0).
						int i = 0;
						while (i < dataDefinitionGlyph.ChangeTemplate.Count)
						{
							dataDefinitionGlyph.ChangeTemplate[i].DisposeWindow(scaleMatrix);
							i++;
						}
					}
				}
			}
			catch
			{
				// A truncated or malformed record lands here, and any contours gathered so far are
				// discarded.
				dataDefinitionGlyph = new GlyphDefinition();
			}
			return dataDefinitionGlyph;
		}

		/// <summary>
		/// The parameter parentGenerator is the GlyphDefinition being filled and shadows the field,
		/// so the font source is reached through this.parentGenerator. Records failing the checks,
		/// or with a count that is not positive, add nothing, so a composite nested inside a
		/// component is not expanded.
		/// </summary>
		private void UnregisterStream(int idLength, GlyphDefinition parentGenerator, PdfMatrix previousKeywords)
		{
			if (idLength < 0 || idLength >= this.parentGenerator.OpenIcon.Length - 1 || this.parentGenerator.OpenIcon[idLength + 1] - this.parentGenerator.OpenIcon[idLength] <= 10)
			{
				return;
			}
			this.parentGenerator.BatchBuildResource.Seek((long)this.parentGenerator.OpenIcon[idLength], SeekOrigin.Begin);
			short contourCount = PdfNumberReader.ReadShort(this.parentGenerator.BatchBuildResource, this.idLength);
			if (contourCount <= 0)
			{
				return;
			}
			// These four header values are read only to move past them.
			short block = PdfNumberReader.ReadShort(this.parentGenerator.BatchBuildResource, this.idLength);
			short yMin = PdfNumberReader.ReadShort(this.parentGenerator.BatchBuildResource, this.idLength);
			short xMax = PdfNumberReader.ReadShort(this.parentGenerator.BatchBuildResource, this.idLength);
			short inputs = PdfNumberReader.ReadShort(this.parentGenerator.BatchBuildResource, this.idLength);
			// Four extra points are appended after the outline points. No contour end index
			// reaches them, so UnregisterResource never draws them.
			PdfPoint[] partWrapper = new PdfPoint[4]
			{
				new PdfPoint(),
				new PdfPoint(),
				new PdfPoint(),
				new PdfPoint()
			};
			int i = 0;
			ushort[] endPoints = new ushort[(int)contourCount];
			i = 0;
			while (i < contourCount)
			{
				endPoints[i] = PdfNumberReader.ReadUShort(this.parentGenerator.BatchBuildResource, this.idLength);
				i++;
			}
			// This is the length of the instruction bytes, which a relative seek skips.
			int offset = (int)PdfNumberReader.ReadUShort(this.parentGenerator.BatchBuildResource, this.idLength);
			long streamPosition = this.parentGenerator.BatchBuildResource.Seek((long)offset, SeekOrigin.Current);
			// Example: end indices {3, 9} give 10 points. The count was checked to be positive, so
			// endPoints is not empty.
			int pointCount = (int)endPoints[endPoints.Length - 1] + 1;
			PdfPoint[] value = new PdfPoint[pointCount + 4];
			byte[] pointFlags = new byte[pointCount + 4];
			i = 0;
			while (i < pointCount)
			{
				byte dataFilter = (byte)PdfNumberReader.ReadByte(this.parentGenerator.BatchBuildResource);
				pointFlags[i] = dataFilter;
				value[i] = new PdfPoint();
				// Bit 8 means the next byte is a repeat count: flag 0x09 followed by 3 applies to
				// this point and the next three. Repeats past pointCount are read but dropped.
				if ((pointFlags[i] & 8) == 8)
				{
					byte repeatCount;
					for (repeatCount = (byte)PdfNumberReader.ReadByte(this.parentGenerator.BatchBuildResource); repeatCount > 0; repeatCount -= 1)
					{
						i++;
						if (i < pointCount)
						{
							pointFlags[i] = dataFilter;
							value[i] = new PdfPoint();
						}
					}
				}
				i++;
			}
			int delta = 0;
			int coordinate = 0;
			i = 0;
			while (i < pointCount)
			{
				delta = 0;
				// Bit 2 means a one-byte magnitude whose sign is set by bit 16 (set means
				// positive). Without bit 2, bit 16 means no change and clear means a signed 16-bit
				// delta. Deltas accumulate: 10, -3, 0 give X values 10, 7, 7.
				if ((pointFlags[i] & 2) != 0)
				{
					delta = PdfNumberReader.ReadByte(this.parentGenerator.BatchBuildResource);
					if ((pointFlags[i] & 16) == 0)
					{
						delta = -delta;
					}
				}
				else if ((pointFlags[i] & 16) == 0)
				{
					delta = (int)PdfNumberReader.ReadShort(this.parentGenerator.BatchBuildResource, this.idLength);
				}
				coordinate += delta;
				value[i].X = (double)coordinate;
				// -19 is ~0x12, which clears bits 2 and 16 and leaves bit 1, the on-curve marker,
				// for UnregisterResource. Bits 4 and 32 survive for the Y pass.
				pointFlags[i] = (byte)((int)pointFlags[i] & -19);
				i++;
			}
			delta = 0;
			coordinate = 0;
			i = 0;
			while (i < pointCount)
			{
				delta = 0;
				// Y uses the same scheme, with bit 4 for a one-byte magnitude and bit 32 as the
				// sign or no-change marker.
				if ((pointFlags[i] & 4) != 0)
				{
					delta = PdfNumberReader.ReadByte(this.parentGenerator.BatchBuildResource);
					if ((pointFlags[i] & 32) == 0)
					{
						delta = -delta;
					}
				}
				else if ((pointFlags[i] & 32) == 0)
				{
					delta = (int)PdfNumberReader.ReadShort(this.parentGenerator.BatchBuildResource, this.idLength);
				}
				coordinate += delta;
				value[i].Y = (double)coordinate;
				pointFlags[i] = (byte)((int)pointFlags[i] & -19);
				i++;
			}
			// The extra points go in before the transform so that it moves them along with the
			// outline.
			Array.Copy(partWrapper, 0, value, pointCount, 4);
			pointCount += 4;
			if (partWrapper[0].X != 0.0)
			{
				double offsetX = partWrapper[0].X;
				i = 0;
				while (i < pointCount)
				{
					value[i].X -= offsetX;
					i++;
				}
			}
			// Composite components pass their matrix here; ViewLine passes null for simple glyphs.
			if (previousKeywords != null)
			{
				previousKeywords.TransformPoints(value);
			}
			// A failure while building this path is swallowed, so the definition keeps whatever
			// earlier components added.
			try
			{
				GraphicPath graphicPath = UnregisterResource(endPoints, value, pointFlags);
				parentGenerator.ChangeTemplate.Add(graphicPath);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads every component entry before decoding any, because each UnregisterStream call
		/// seeks the shared stream elsewhere. Interleaving the two would lose the position of the
		/// next entry.
		/// </summary>
		private void AddStore(GlyphDefinition idLength)
		{
			MemoryStream outerContext = parentGenerator.BatchBuildResource;
			CompositeGlyph compositeGlyph = null;
			ushort flags = 0;
			List<CompositeGlyph> list = new List<CompositeGlyph>();
			// These calls skip the four header values.
			PdfNumberReader.ReadShort(parentGenerator.BatchBuildResource, this.idLength);
			PdfNumberReader.ReadShort(parentGenerator.BatchBuildResource, this.idLength);
			PdfNumberReader.ReadShort(parentGenerator.BatchBuildResource, this.idLength);
			PdfNumberReader.ReadShort(parentGenerator.BatchBuildResource, this.idLength);
			do
			{
				compositeGlyph = new CompositeGlyph();
				list.Add(compositeGlyph);
				// Bit 32 means another component follows, so the loop always reads at least one
				// entry.
				flags = PdfNumberReader.ReadUShort(outerContext, this.idLength);
				compositeGlyph.Flags = flags;
				compositeGlyph.GlyphIndex = PdfNumberReader.ReadUShort(outerContext, this.idLength);
				compositeGlyph.XScale = 1.0;
				compositeGlyph.YScale = 1.0;
				// Bit 1 selects 16-bit arguments. Otherwise each argument is a signed byte, so
				// 0xFF reads as -1.
				if ((flags & 1) == 1)
				{
					compositeGlyph.Argument1 = PdfNumberReader.ReadShort(outerContext, this.idLength);
					compositeGlyph.Argument2 = PdfNumberReader.ReadShort(outerContext, this.idLength);
				}
				else
				{
					compositeGlyph.Argument1 = (int)((sbyte)PdfNumberReader.ReadByte(outerContext));
					compositeGlyph.Argument2 = (int)((sbyte)PdfNumberReader.ReadByte(outerContext));
				}
				// Bit 8 gives one F2Dot14 value for both axes, bit 64 separate X and Y values, and
				// bit 128 (or flags exactly 4367) a 2x2 matrix read as X, 01, 10, Y. Without any
				// of these, the scales stay 1.
				if ((flags & 8) == 8)
				{
					compositeGlyph.XScale = PdfNumberReader.ReadF2Dot14(outerContext, this.idLength);
					compositeGlyph.YScale = compositeGlyph.XScale;
				}
				else if ((flags & 64) == 64)
				{
					compositeGlyph.XScale = PdfNumberReader.ReadF2Dot14(outerContext, this.idLength);
					compositeGlyph.YScale = PdfNumberReader.ReadF2Dot14(outerContext, this.idLength);
				}
				else if ((((flags & 128) == 128) || (flags == 4367)))
				{
					compositeGlyph.XScale = PdfNumberReader.ReadF2Dot14(outerContext, this.idLength);
					compositeGlyph.Scale01 = PdfNumberReader.ReadF2Dot14(outerContext, this.idLength);
					compositeGlyph.Scale10 = PdfNumberReader.ReadF2Dot14(outerContext, this.idLength);
					compositeGlyph.YScale = PdfNumberReader.ReadF2Dot14(outerContext, this.idLength);
				}
			}
			while ((flags & 32) != 0);
			for (int i = 0; i < list.Count; i++)
			{
				// These values are declared inside the loop, so an offset or scale set by one
				// component does not carry over to later components that do not set their own.
				double scaleX = 1.0;
				double scale01 = 0.0;
				double scale10 = 0.0;
				double scaleY = 1.0;
				double offsetX = 0.0;
				double offsetY = 0.0;
				compositeGlyph = list[i];
				// Bit 2 makes the arguments an offset. Without it they give none, except in the
				// 2x2 case below, which uses them as offsets either way.
				if ((compositeGlyph.Flags & 2) == 2)
				{
					offsetX = compositeGlyph.Argument1;
					offsetY = compositeGlyph.Argument2;
				}
				if ((((compositeGlyph.Flags & 8) == 8) || ((compositeGlyph.Flags & 64) == 64)))
				{
					scaleX = compositeGlyph.XScale;
					scaleY = compositeGlyph.YScale;
				}
				if ((((compositeGlyph.Flags & 128) == 128) || (compositeGlyph.Flags == 4367)))
				{
					offsetX = compositeGlyph.Argument1;
					offsetY = compositeGlyph.Argument2;
					scaleX = compositeGlyph.XScale;
					scale01 = compositeGlyph.Scale01;
					scale10 = compositeGlyph.Scale10;
					scaleY = compositeGlyph.YScale;
				}
				// Example: flags 0x0A with arguments (100, -50) and scale 0.5 give the matrix
				// (0.5, 0, 0, 0.5, 100, -50).
				PdfMatrix partWrapper = new PdfMatrix(scaleX, scale01, scale10, scaleY, offsetX, offsetY);
				// Every component is decoded into the same GlyphDefinition, so its contours join
				// those already added.
				UnregisterStream(compositeGlyph.GlyphIndex, idLength, partWrapper);
			}
		}

		/// <summary>
		/// Builds one path from contour end indices, points and flags, where bit 1 of a flag marks
		/// an on-curve point. On-curve points go to ExitDisk, and each off-curve point goes to
		/// JoinBitmap as a control point paired with an end point. Returns null on flag patterns it
		/// does not handle.
		/// </summary>
		private GraphicPath UnregisterResource(ushort[] idLength, PdfPoint[] parentGenerator, byte[] previousKeywords)
		{
			GraphicPath graphicPath = new GraphicPath(new GraphicPathItem
			{
				ItemCommand = 255,
				Points = new double[0]
			});
			int pointIndex = 0;
			for (int i = 0; i < idLength.Length; i++)
			{
				bool closeContour = true;
				int endIndex = (int)idLength[i];
				double startX = parentGenerator[pointIndex].X;
				double startY = parentGenerator[pointIndex].Y;
				double endX = parentGenerator[endIndex].X;
				double endY = parentGenerator[endIndex].Y;
				double x = startX;
				double y = startY;
				byte pointType = (byte)(previousKeywords[pointIndex] & 3);
				if (pointType == 2)
				{
					return null;
				}
				// A contour that starts off-curve needs an on-curve start. The last point serves
				// if it is on-curve, and endIndex then shrinks so that point is not visited twice;
				// otherwise the start is the midpoint of the first and last points. Stepping
				// pointIndex back makes the loop revisit the first point. Example: points 0..3
				// with only point 3 on-curve start at point 3 and visit 0, 1, 2.
				if (pointType == 0)
				{
					if ((previousKeywords[endIndex] & 3) == 1)
					{
						startX = endX;
						startY = endY;
						endIndex--;
					}
					else
					{
						startX = (startX + endX) / 2.0;
						startY = (startY + endY) / 2.0;
						endX = startX;
						endY = startY;
					}
					pointIndex--;
				}
				graphicPath.RemoveActivator(startX, startY);
				while (pointIndex < endIndex)
				{
					bool reachedOnCurve;
					pointIndex++;
					pointType = (byte)(previousKeywords[pointIndex] & 3);
					if (pointType == 1)
					{
						graphicPath.ExitDisk(parentGenerator[pointIndex].X, parentGenerator[pointIndex].Y);
					}
					else
					{
						if (pointType == 0)
						{
							reachedOnCurve = false;
							x = parentGenerator[pointIndex].X;
							y = parentGenerator[pointIndex].Y;
							// Two off-curve points in a row imply an on-curve point halfway
							// between them. Controls (0,0) then (10,0) give a curve ending at
							// (5,0), and (10,0) becomes the next control point.
							while (pointIndex < endIndex)
							{
								pointIndex++;
								pointType = (byte)(previousKeywords[pointIndex] & 3);
								double nextX = parentGenerator[pointIndex].X;
								double nextY = parentGenerator[pointIndex].Y;
								if (pointType == 1)
								{
									graphicPath.JoinBitmap(x, y, nextX, nextY);
									reachedOnCurve = true;
									break;
								}
								if (pointType != 0)
								{
									return null;
								}
								double mId = (x + nextX) / 2.0;
								double mKeyword = (y + nextY) / 2.0;
								graphicPath.JoinBitmap(x, y, mId, mKeyword);
								x = nextX;
								y = nextY;
							}
							// The contour ran out while off-curve, so the last curve ends at the
							// start point and the closing ExitDisk is skipped.
							if (!reachedOnCurve)
							{
								graphicPath.JoinBitmap(x, y, startX, startY);
								closeContour = false;
								break;
							}
						}
						else
						{
							if (pointIndex + 1 > endIndex || (previousKeywords[pointIndex + 1] & 3) != 2)
							{
								return null;
							}
							pointIndex += 2;
							double x1 = parentGenerator[pointIndex - 2].X;
							double y1 = parentGenerator[pointIndex - 2].Y;
							double x2 = parentGenerator[pointIndex - 1].X;
							double y2 = parentGenerator[pointIndex - 1].Y;
							if (pointIndex <= endIndex)
							{
								double x3 = parentGenerator[pointIndex].X;
								double y3 = parentGenerator[pointIndex].Y;
								graphicPath.SortNetwork(x1, y1, x2, y2, x3, y3);
							}
							else
							{
								graphicPath.SortNetwork(x1, y1, x2, y2, startX, startY);
								closeContour = false;
							}
						}
					}
				}
				if (closeContour)
				{
					graphicPath.ExitDisk(startX, startY);
				}
				// Resets from the stored end index, because endIndex may have been decremented or
				// the loop may have left early.
				pointIndex = (int)(idLength[i] + 1);
			}
			graphicPath.FormatMenuItem();
			graphicPath.ListWindow();
			return graphicPath;
		}
	}
}
