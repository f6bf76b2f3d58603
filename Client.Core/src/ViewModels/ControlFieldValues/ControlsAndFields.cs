/*
 * Plain data types for the JSON values that form controls store: signatures drawn on a pad,
 * e-signatures, sketches, GPS readings, images and audio clips. Apart from SketchFilePaths, each
 * type is only a set of fields filled by serialization or by the view models that read and write
 * these values. SketchV2Helper builds a SketchValue with Version 2, and Initialize reads the
 * AttachmentFile from a SketchFilePaths.
 */
using System;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Utilities;

namespace Client.Core.ViewModels.ControlFieldValues
{
    /// <summary>
    /// Text and Font sit beside Data, which holds the strokes. Each stroke has one colour and an
    /// ordered list of points, each with x, y and time.
    /// </summary>
    public class SignatureJson
    {
        public string Text { get; set; }
        public string Font { get; set; }
        public Guid FileId { get; set; }
        public SignaturePadLine[] Data { get; set; }
    }
    public class SignaturePadLine
    {
        public string color { get; set; }
        public SignaturePadPoint[] points { get; set; }
    }
    public class SignaturePadPoint
    {
        public double x { get; set; }
        public double y { get; set; }
        public double time { get; set; }
    }

    public class ESignJson
    {
        public Guid FileId { get; set; }
        public string SignedByName { get; set; }
        public string SignedByEmail { get; set; }
        public Guid? SignedBy { get; set; }
        public bool? FromPublicForm { get; set; }
    }

    /// <summary>
    /// DrawAttachmentId and DrawFileId point to the PNG that GetValue saves from the page.
    /// AttachmentId and FileId point to a file whose id the page reports.
    /// </summary>
    public class SketchValue
    {
        public string Value;
        public string DrawAttachmentId;
        public string AttachmentId;
        public string DrawFileId;
        public string FileId;
        public int Version;
    }

    /// <summary>
    /// Returned by FieldValueViewModel.GetSketchFilePaths. The file fields default to null, so a
    /// file that cannot be resolved stays null, and Initialize checks for that.
    /// </summary>
    public class SketchFilePaths
    {
        public string Value;
        public File DrawAttachmentFile = null;
        public string DrawAttachmentFullFilePath = null;
        public File AttachmentFile = null;
        public string AttachmentFullFilePath = null;
    }

    /// <summary>
    /// The coordinates and accuracy are nullable, so a reading without a fix can still carry an
    /// Error text.
    /// </summary>
    public class GPSValue
    {
        public string AttachmentId;
        public string FileId;
        public double? Latitude;
        public double? Longitude;
        public int? Accuracy;
        public string Error;
    }

    public class ImageValue
	{
		public Guid? AttachmentId;
		public Guid? FileId;
	}

    public class AudioValue
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public double Length { get; set; }
        public string Type { get; set; }
        public DateTime TimeStamp { get; set; }
        public Guid FileId { get; set; }
    }
}
