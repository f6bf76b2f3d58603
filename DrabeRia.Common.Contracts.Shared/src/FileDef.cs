using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    /// <summary>
    /// Attachment record; at most one of AttachmentId, FormId and TemplateId is expected to be set,
    /// depending on the owner.
    /// </summary>
    [DataContract]
    public class FileDef : DefModel
    {
        [DataMember]
        public virtual Guid Id { get; set; }
        [DataMember]
        public virtual int Width { get; set; }
        [DataMember]
        public virtual int Height { get; set; }
        [DataMember]
        public virtual string FileStorageUrl { get; set; }
        /// <summary>
        /// Always emitted, so a large Data array adds to every payload that carries this file.
        /// </summary>
        [DataMember]
        public virtual byte[] Data { get; set; }
        [DataMember]
        public virtual string ContentType { get; set; } // added to support other file types added by actions, e.g. PDFs

        [DataMember(EmitDefaultValue=false, Name="a")]
        public virtual Guid? AttachmentId { get; set; } // Guid of the attachment. Only set on attachments

        [DataMember(EmitDefaultValue=false, Name="f")]
        public virtual Guid? FormId { get; set; } // Guid of the form. Only set on form version attachments

        [DataMember(EmitDefaultValue=false, Name="t")]
        public virtual Guid? TemplateId { get; set; } // GUid of the template. Only set on template attachments
        
    }
}
