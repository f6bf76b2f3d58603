/*
 * Decodes LZW-compressed data as used by PDF's LZW filter, reading codes whose width grows from
 * the initial 9 bits up to 12 and writing the decoded bytes to an output stream. A shared table
 * object holds the code dictionary, a done flag, the starting width and code values, the
 * /EarlyChange offset and a byte buffer. The decoder's own fields hold the running width, current
 * code, previous code, next free code and current string length. The constructor runs
 * DeployProject to set up the table, and LoadResource copies the table's starting values into the
 * running fields before each pass; code 256 resets the dictionary and code 257 ends the data.
 */
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal class EmulatorDictionary
    {
        /// <summary>
        /// Table state read and written by every method; it is created once and reused by later
        /// DeployProject calls.
        /// </summary>
        private IconSerializer categoryInstance;
        
        /// <summary>
        /// Code source; a MenuType when the constructor flag is true, otherwise a plain
        /// BitStreamReader.
        /// </summary>
        private Mivoza.Pdf.Core.BitStreamReader fontEnabled;
        
        /// <summary>
        /// Initial code width, 9 unless changed through NavigateStub.
        /// </summary>
        private int userDataCollection;
        
        /// <summary>
        /// Running code width, current code, previous code (-1 right after a reset), next free code
        /// and length of the string being written.
        /// </summary>
        private int rootId;
        
        private int parentUrl;
        
        private int pathPosition;
        
        private int previousUri;
        
        private int optionsLength;

        
        internal EmulatorDictionary(Mivoza.Pdf.Core.Cos.PdfCosDictionary categoryInstance) : this(categoryInstance, false)
        {
        }

        internal EmulatorDictionary(Mivoza.Pdf.Core.Cos.PdfCosDictionary categoryInstance, bool fontEnabled)
        {
            // The width is set before DeployProject because DeployProject copies it into the
            // table.
            this.userDataCollection = 9;
            
            this.DeployProject(categoryInstance, fontEnabled);
        }
        
        internal int NavigateStub
        {
            get
            {
                return this.userDataCollection;
            }
            set
            {
                this.userDataCollection = value;
                
                // Keeps the table's starting width in step, so the next LoadResource begins with
                // the new width.
                this.categoryInstance.IncreaseAssembly = this.userDataCollection;
            }
        }

        
        internal void DeployProject(Mivoza.Pdf.Core.Cos.PdfCosDictionary categoryInstance, bool fontEnabled)
        {
            if (this.categoryInstance == null)
            {
                this.categoryInstance = new IconSerializer();
            }
            
            this.categoryInstance.LoadMemory = false;
            
            // EarlyChange is looked up with 1 as the fallback, and is 1 when no dictionary is
            // given. It lowers the code count at which the width grows.
            this.categoryInstance.LoadResource = ((categoryInstance != null) ? categoryInstance.InsertDrive("/EarlyChange", 1) : 1);
            
            // Entries 0–255 are single bytes: first and last byte equal the index, length is 1 and
            // there is no prefix (-1). Entries from 256 up are blanked with length 0.
            for (int i = 0; i < 256; i++)
            {
                this.categoryInstance.NavigateAspect[i].CopyBuilder = ((byte)i);
                
                this.categoryInstance.NavigateAspect[i].CloneServer = ((byte)i);
                
                this.categoryInstance.NavigateAspect[i].DisconnectBuilder = 1;
                
                this.categoryInstance.NavigateAspect[i].RebuildPath = -1;
            }
            int j = 256;
            while (j < this.categoryInstance.NavigateAspect.Length)
            {
                this.categoryInstance.NavigateAspect[j].CopyBuilder = 0;
                
                this.categoryInstance.NavigateAspect[j].CloneServer = 0;
                
                this.categoryInstance.NavigateAspect[j].DisconnectBuilder = 0;
                
                this.categoryInstance.NavigateAspect[j].RebuildPath = -1;
                
                j++;
            }
            
            this.categoryInstance.IncreaseAssembly = this.userDataCollection;
            
            // Starting state copied by LoadResource: current code -1, next free code 258, previous
            // code -1.
            this.categoryInstance.RemoveTextFile = -1;
            
            this.categoryInstance.PrintProject = 258;
            
            this.categoryInstance.CleanEmulator = -1;
            
            if (fontEnabled)
            {
                this.fontEnabled = new MenuType();
                return;
            }
            this.fontEnabled = new Mivoza.Pdf.Core.BitStreamReader();
        }

        /// <summary>
        /// Clears the done flag so the decode loop can run again on a new input.
        /// </summary>
        internal void LoadMemory()
        {
            this.categoryInstance.LoadMemory = false;
        }

        /// <summary>
        /// Resets the running fields to the table's starting values and zeroes the string length.
        /// </summary>
        internal void LoadResource()
        {
            this.rootId = this.categoryInstance.IncreaseAssembly;
            
            this.parentUrl = this.categoryInstance.RemoveTextFile;
            
            this.pathPosition = this.categoryInstance.CleanEmulator;
            
            this.previousUri = this.categoryInstance.PrintProject;
            
            this.optionsLength = 0;
        }

        
        /// <summary>
        /// Decodes the whole input into a new in-memory block stream, rewound to 0 so the caller
        /// reads from the start.
        /// </summary>
        internal Mivoza.Pdf.Core.PdfBlockStream IncreaseAssembly(Stream categoryInstance)
        {
            this.LoadResource();
            Mivoza.Pdf.Core.PdfBlockStream premisePortal = new Mivoza.Pdf.Core.PdfBlockStream();
            
            this.IncreaseAssembly(categoryInstance, premisePortal);
            premisePortal.Position = 0L;
            return premisePortal;
        }

        
        /// <summary>
        /// Handles one code per loop. It stops when a read returns -1, when the input is exhausted,
        /// on code 257, or on an invalid code; only code 257 and end of input set the done flag,
        /// and bytes already written stay in the output.
        /// </summary>
        internal void IncreaseAssembly(Stream categoryInstance, Stream fontEnabled)
        {
            this.fontEnabled.TakeHint(categoryInstance);
            while (!this.categoryInstance.LoadMemory)
            {
                this.parentUrl = this.fontEnabled.ReadBits(this.rootId);
                if (this.parentUrl == -1)
                {
                    break;
                }
                // Stops once the input stream sits at its end and the reader reports no more data.
                if (categoryInstance.Length == categoryInstance.Position && this.fontEnabled.NoMoreData)
                {
                    this.categoryInstance.LoadMemory = true;
                    return;
                }
                if (this.parentUrl == 257)
                {
                    this.categoryInstance.LoadMemory = true;
                    return;
                }
                if (this.parentUrl == 256)
                {
                    // Clear code: the width returns to its initial value, the next free code to
                    // 258 and the previous code to unset. Old entries remain and are overwritten
                    // as new ones are added.
                    this.rootId = this.userDataCollection;
                    
                    this.previousUri = 258;
                    
                    this.pathPosition = -1;
                }
                else
                {
                    // Rejects a code outside the table, a code beyond the next free code (equal is
                    // allowed), and a multi-byte code as the first code after a reset.
                    if (this.parentUrl >= this.categoryInstance.NavigateAspect.Length || this.parentUrl > this.previousUri || (this.pathPosition == -1 && this.parentUrl > 255))
                    {
                        break;
                    }
                    // The first code after a reset adds no entry; it only becomes the previous
                    // code.
                    if (this.pathPosition == -1)
                    {
                        this.pathPosition = this.parentUrl;
                    }
                    else
                    {
                        if (this.previousUri >= this.categoryInstance.NavigateAspect.Length)
                        {
                            break;
                        }
                        // The new entry is the previous string plus one byte: its prefix is the
                        // previous code, its first byte is the prefix's first byte and its length
                        // is the prefix's length + 1. Its last byte is the current code's first
                        // byte, or, when the current code is this new entry, the previous string's
                        // first byte.
                        this.categoryInstance.NavigateAspect[this.previousUri].RebuildPath = this.pathPosition;
                        
                        this.categoryInstance.NavigateAspect[this.previousUri].CloneServer = this.categoryInstance.NavigateAspect[this.pathPosition].CloneServer;
                        
                        this.categoryInstance.NavigateAspect[this.previousUri].DisconnectBuilder = (ushort)(this.categoryInstance.NavigateAspect[this.pathPosition].DisconnectBuilder + 1);
                        if (this.parentUrl < this.previousUri)
                        {
                            this.categoryInstance.NavigateAspect[this.previousUri].CopyBuilder = this.categoryInstance.NavigateAspect[this.parentUrl].CloneServer;
                        }
                        else if (this.parentUrl == this.previousUri)
                        {
                            this.categoryInstance.NavigateAspect[this.previousUri].CopyBuilder = this.categoryInstance.NavigateAspect[this.previousUri].CloneServer;
                        }
                        this.previousUri++;
                        // The width grows when the next free code passes (1 << width) −
                        // EarlyChange − 1. With EarlyChange 1 at width 9 the limit is 510, so
                        // width becomes 10 once the next code reaches 511; with EarlyChange 0 this
                        // happens at 512. The width is capped at 12.
                        if (this.previousUri > (1 << this.rootId) - this.categoryInstance.LoadResource - 1)
                        {
                            this.rootId++;
                            if (this.rootId > 12)
                            {
                                this.rootId = 12;
                            }
                        }
                        this.pathPosition = this.parentUrl;
                    }
                    if (this.parentUrl > 255)
                    {
                        this.optionsLength = this.categoryInstance.NavigateAspect[this.parentUrl].DisconnectBuilder;
                        // The string length must fit the byte buffer, or decoding stops.
                        if (this.optionsLength <= 0 || this.optionsLength > this.categoryInstance.QuoteDialog.Length)
                        {
                            break;
                        }
                        
                        this.categoryInstance.RebuildDrive = 0;
                        
                        this.categoryInstance.HideDialog = this.optionsLength;
                        
                        int index = this.categoryInstance.HideDialog;
                        // Walks the prefix chain back from the code, storing each last byte from
                        // the buffer's end towards its start, so the bytes end up in reading
                        // order.
                        do
                        {
                            this.categoryInstance.QuoteDialog[--index] = this.categoryInstance.NavigateAspect[this.parentUrl].CopyBuilder;
                            this.parentUrl = this.categoryInstance.NavigateAspect[this.parentUrl].RebuildPath;
                        }
                        while (this.parentUrl >= 0 && index > 0);
                    }
                    else
                    {
                        this.categoryInstance.QuoteDialog[0] = (byte)this.parentUrl;
                        
                        this.categoryInstance.RebuildDrive = 0;
                        
                        this.categoryInstance.HideDialog = 1;
                    }
                    // Copies the buffered string to the output one byte at a time.
                    while (this.categoryInstance.RebuildDrive < this.categoryInstance.HideDialog)
                    {
                        fontEnabled.WriteByte(this.categoryInstance.QuoteDialog[this.categoryInstance.RebuildDrive]);
                        this.categoryInstance.RebuildDrive++;
                    }
                }
            }
        }
    }
}
