// The geometry models and the attachment value are the PDF generator's (010); Client.Core uses them as they are.
global using PointF = DrabeRia.Common.PdfGenerator.Core.Models.PointF;
global using RectF = DrabeRia.Common.PdfGenerator.Core.Models.RectF;
global using SizeF = DrabeRia.Common.PdfGenerator.Core.Models.SizeF;
global using FileAttachment = DrabeRia.Common.PdfGenerator.Core.Utilities.FileAttachment;
