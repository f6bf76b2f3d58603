/*
 * Saved signature and initials, each a SavedSignature that holds an integer signing method, text,
 * font, a data string and a sequence of files, where each file has an id and a width. None of
 * these types carries attributes or logic.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class SavedSignatures
    {
        public SavedSignature Signature { get; set; }
        
        public SavedSignature Initials { get; set; }
    }

    public class SavedSignature
    {
        public int SigningMethod { get; set; }
        
        public string Text { get; set; }
        
        public string Font { get; set; }
        
        public string Data { get; set; }
        
        public IEnumerable<SavedSignatureFile> Files { get; set; }
    }

    public class SavedSignatureFile
    {
        public Guid FileId { get; set; }
        
        public int Width { get; set; }
    }
}
