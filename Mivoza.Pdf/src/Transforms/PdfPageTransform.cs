using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.NetStandard;
using System.Collections.Generic;

namespace Mivoza.Pdf.Transforms
{
	/// <summary>
	/// Represents a page transform operation.
	/// </summary>
	public class PdfPageTransform
	{
		/// <summary>
		/// The transformed output operators.
		/// </summary>
		protected List<PdfContentStreamOperator> outputOperators;
		/// <summary>
		/// The pdf context container.
		/// </summary>
		protected PdfContentStreamContainer context;
		/// <summary>
		/// The stack holding transformed page stream.
		/// </summary>
		protected Stack<PdfBlockStream> transformedStreams = new Stack<PdfBlockStream>();
		/// <summary>
		/// The work buffer.
		/// </summary>
		protected byte[] workBuffer = new byte[4096];

		/// <summary>
		/// Holds containers currently being transformed, so a form or pattern that refers back to
		/// itself is not entered again.
		/// </summary>
		private readonly HashSet<object> nestedContainers = new HashSet<object>();

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPageTransform"/> class.
		/// </summary>
		public PdfPageTransform()
		{
		}

		/// <summary>
		/// Gets the pdf conetxt container.
		/// </summary>
		/// <value>The pdf content steam container.</value>
		public PdfContentStreamContainer Context
		{
			get
			{
				return context;
			}
			internal set
			{
				context = value;
			}
		}

		/// <summary>
		/// Parses all content of the current container, sends each operator through DeployMenuItem,
		/// then writes the result back as the new content.
		/// </summary>
		internal virtual void SplitControl()
		{
			transformedStreams.Push(new PdfBlockStream());
			outputOperators = new List<PdfContentStreamOperator>();
			Setup();

			PdfCosArray contents = context.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			if (contents == null)
			{
				contents = new PdfCosArray();
				// A single non-array /Contents is treated as a one-element list holding that stream;
				// a form or pattern stream as a one-element list holding the container itself.
				PdfCosStream singleContent = context.ContentStreamContainer[PdfNames.Contents] as PdfCosStream;
				if (singleContent != null)
				{
					contents.Add(singleContent);
				}
				else
				{
					contents.Add(Context.ContentStreamContainer);
				}
			}

			if (contents != null)
			{
				PageTransformParser parser = new PageTransformParser(null, this);
				parser.Context = context;
				PdfBlockStream concatStream = new PdfBlockStream();
				for (int i = 0; i < contents.Length; i++)
				{
					PdfCosStream stream = contents[i] as PdfCosStream;
					if (stream != null)
					{
						concatStream.FreeConfig(stream.DecodedStream);
						// A space between streams keeps the last token of one from joining the
						// first token of the next.
						concatStream.WriteByte(32);
					}
				}
				concatStream.Position = 0;
				parser.ParseContent(concatStream, false, false);
				parser.HandleEndParsing();
			}

			PdfBlockStream contentStream = transformedStreams.Pop();
			PdfCosName filter = null;
			// Output of 16 bytes or less is stored uncompressed with a null /Filter.
			if (contentStream.Length > 16)
			{
				contentStream = Filter.QuoteResource(contentStream);
				filter = PdfNames.FlateDecode;
			}

			PdfPage page = context as PdfPage;
			if (page != null)
			{
				PdfCosStream newContent = new PdfCosStream();
				newContent[PdfNames.Filter] = filter;
				newContent.InternalStream = contentStream;
				context.ContentStreamContainer[PdfNames.Contents] = newContent;
				page.NavigateCondition(3);
			}
			else
			{
				(context.ContentStreamContainer as PdfCosStream).InternalStream = contentStream;
				context.ContentStreamContainer[PdfNames.Filter] = filter;
			}

			CleanUp();
		}

		internal void DeployMenuItem(PdfContentStreamOperator op)
		{
			// Each operator is tagged with the container in effect now, which changes while nested
			// content is transformed.
			op.Context = context;
			TransformOperator(op, outputOperators);

			PdfBlockStream stream = transformedStreams.Peek();
			for (int i = 0; i < outputOperators.Count; i++)
			{
				// Every emitted operator is written to the innermost stream on the stack, one per
				// line.
				outputOperators[i].ProcessPackage(stream);
				stream.WriteByte(10);
			}

			PdfDisplayFormXObjectOperator form = op as PdfDisplayFormXObjectOperator;
			// Nested content is transformed only if the operator was kept in the output; clearing
			// first stops the nested pass from writing the outer operators.
			if (form != null && outputOperators.Count > 0)
			{
				outputOperators.Clear();

				TransformNested(form.FormXObject);
			}
			PdfSetStrokeColorNOperator strokePatternOp = op as PdfSetStrokeColorNOperator;
			// The SCN operator must still be in the output, which holds only when
			// TransformOperator left it unchanged.
			if (strokePatternOp != null && outputOperators.IndexOf(strokePatternOp) != -1)
			{
				if (strokePatternOp.PatternID != null)
				{
					PdfTilingPattern pat = PdfPattern.SearchPlugin(context.GetPatternResource(strokePatternOp.PatternID)) as PdfTilingPattern;
					if (pat != null)
					{
						outputOperators.Clear();

						TransformNested(pat.PatternContainer);
					}
				}
			}

			PdfSetFillColorNOperator fillPatternOp = op as PdfSetFillColorNOperator;
			if (fillPatternOp != null)
			{
				if (outputOperators.IndexOf(fillPatternOp) != -1)
				{
					if (fillPatternOp.PatternID != null)
					{
						PdfPattern p = PdfPattern.SearchPlugin(context.GetPatternResource(fillPatternOp.PatternID));
						PdfTilingPattern pat = p as PdfTilingPattern;
						if (pat != null)
						{
							outputOperators.Clear();

							TransformNested(pat.PatternContainer);
						}
						else
						{
							PdfShadingPattern shadingPattern = p as PdfShadingPattern;
							if (shadingPattern != null)
							{
								TransformShading(shadingPattern.Shading);
							}
						}
					}
				}
			}

			outputOperators.Clear();
		}

		private void TransformNested(PdfContentStreamContainer nested)
		{
			if (nested == null || nested.ContentStreamContainer == null || !nestedContainers.Add(nested.ContentStreamContainer))
			{
				return;
			}

			// The outer context is restored and the guard entry removed even if the nested
			// transform throws, so a container can be transformed again from another place.
			PdfContentStreamContainer container = context;
			context = nested;
			try
			{
				SplitControl();
			}
			finally
			{
				context = container;
				nestedContainers.Remove(nested.ContentStreamContainer);
			}
		}

		/// <summary>
		/// Transforms the pdf operator.
		/// </summary>
		/// <param name="input">The input operator.</param>
		/// <param name="output">The collection of output operators.</param>
		protected virtual void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
		{
			output.Add(input);
		}

		/// <summary>
		/// Called when the shading transform is needed.
		/// </summary>
		protected virtual void TransformShading(PdfShading shading)
		{
		}

		/// <summary>
		/// Called when the transformation is starting.
		/// </summary>
		protected virtual void Setup()
		{
		}

		/// <summary>
		/// Called when the transformation is completed or aborted.
		/// </summary>
		protected virtual void CleanUp()
		{
		}
	}
}
