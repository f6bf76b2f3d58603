/*
 * Turns the tokens from a PluginConverter into COS objects (numbers, booleans, names, strings,
 * arrays, dictionaries, references and streams) for the PDF reader. ReadIndirectObject reads an
 * "number generation keyword" header and one value, then reads any stream bytes that follow;
 * ReadPdfObject reads a single value with no header. Both hand nested arrays and dictionaries to
 * ReadArrayObject and ReadDictionaryContent, which call each other recursively. The object number
 * and generation travel down as dataPosition and posLength, so every string can go through the
 * security handler's SortPciture. The tokenizer writes each token into the caller's buffer from
 * index 0, so a token's bytes must be converted or copied before the next RemovePath call.
 */
namespace Mivoza.Pdf.NetStandard
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	using Mivoza.Pdf.Core;
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Core.Security;

	/// <summary>
	/// Holds one stream, a tokenizer over that same stream and a replaceable security handler, and
	/// builds COS objects from them on each read call.
	/// </summary>
	internal class ActivatorType
	{
		#region Fields

		/// <summary>
		/// Read directly by ReadIndirectObject and ReadStreamData for the bytes after the stream
		/// keyword, starting at whatever position the tokenizer left.
		/// </summary>
		private PdfStream stream;
		/// <summary>
		/// Built on the same PdfStream as the stream field; every token-level read goes through its
		/// RemovePath.
		/// </summary>
		private PluginConverter parser;
		/// <summary>
		/// Every string and every block of stream data passes through this handler's SortPciture
		/// before it is stored.
		/// </summary>
		private PdfSecurityHandler pdfSecurityHandler;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// The handler starts as a StreamEventArgs instance; assign SecurityHandler before reading
		/// objects if another handler is needed, because strings are processed as they are parsed.
		/// </summary>
		internal ActivatorType(PdfStream stream)
		{
			this.stream = stream;
			this.parser = new PluginConverter(stream);
			this.pdfSecurityHandler = new StreamEventArgs();
		}

		#endregion

		#region Properties

		internal PdfStream Stream
		{
			get { return this.stream; }
		}

		internal PluginConverter Parser
		{
			get { return this.parser; }
		}

		/// <summary>
		/// Can be replaced between reads; objects already built keep the bytes the previous handler
		/// returned.
		/// </summary>
		internal PdfSecurityHandler SecurityHandler
		{
			get { return this.pdfSecurityHandler; }
			set { this.pdfSecurityHandler = value; }
		}

		#endregion

		#region Methods

        /// <summary>
        /// Called just after the array start token has been read, and consumes tokens up to the
        /// end-of-array token. Returns null on a tokenizer error, an unexpected token, a malformed
        /// reference, too deep nesting, or a failed nested value, so one bad element discards the
        /// whole array.
        /// </summary>
        internal PdfCosArray ReadArrayObject(byte[] buffer, long dataPosition, int posLength)
        {
            // containterType counts integers held back (0 to 2) because they may still turn out to
            // be the object and generation numbers of a reference.
            int intNumber1 = 0, intNumber2 = 0, containterType = 0;
            ConfigManager state;

            // Nested arrays and dictionaries recurse through this method, so the check returns
            // null instead of running out of stack on deeply nested input.
            if (!HasStackRoom())
                return null;

            PdfCosArray result = new PdfCosArray();

            while (true)
            {
                // A negative length marks a tokenizer failure; otherwise the token's bytes sit in
                // buffer[0..tokenLength).
                int tokenLength = this.parser.RemovePath(buffer, out state);
                if (tokenLength < 0)
                    return null;

                //pending integers that do not form a reference are added as numbers
                switch (state)
                {
                    case ConfigManager.lastNames:
                    case ConfigManager.queryToken:
                        break;

                    // Any token other than an integer or a reference marker means the held-back
                    // integers were plain numbers, so they are added in order before the new
                    // token.
                    default:
                        if (containterType > 0)
                            result.Add(new PdfCosNumber(intNumber1));
                        if (containterType > 1)
                            result.Add(new PdfCosNumber(intNumber2));
                        containterType = 0;
                        break;
                }

                //a third integer in a row: the first one is a plain number
                if (state == ConfigManager.lastNames && containterType == 2)
                {
                    // Example: for "5 6 7", reaching 7 with two integers held adds 5, shifts 6
                    // into the first slot, and lets 7 become the second, so only the last two
                    // integers can form a reference.
                    result.Add(new PdfCosNumber(intNumber1));
                    intNumber1 = intNumber2;
                    containterType--;
                }

                switch (state)
                {
                    //end of array
                    case ConfigManager.firstId:
                        // Integers still held back were already added by the first switch, because
                        // the end token falls into its default branch.
                        result.HideActivator = false;
                        return result;

                    //integer
                    case ConfigManager.lastNames:
                        // Only the first two held integers are parsed; the shift above ensures
                        // containterType is at most 1 here.
                        if (containterType == 0)
                            intNumber1 = (int)OutlineSerializer.ClearDialog(buffer, 0, tokenLength);
                        if (containterType == 1)
                            intNumber2 = (int)OutlineSerializer.ClearDialog(buffer, 0, tokenLength);
                        containterType++;
                        break;

                    //object reference
                    case ConfigManager.queryToken:
                        // A reference marker needs exactly two held integers; "1 0 R" adds
                        // GroupScope(1, 0), while "0 R" or a bare "R" fails the array.
                        if (containterType != 2)
                            return null;
                        result.Add(new GroupScope(intNumber1, intNumber2));
                        containterType = 0;
                        break;

                    //array start
                    case ConfigManager.syncObjectID:
                        // The recursive call consumes the nested array's tokens up to its own end
                        // token, so this loop resumes after it.
                        PdfCosArray arrayL = this.ReadArrayObject(buffer, dataPosition, posLength);
                        if (arrayL == null)
                            return null;
                        result.Add(arrayL);
                        break;

                    //dictionary start
                    case ConfigManager.node:
                        PdfCosDictionary dictionary = this.ReadDictionaryObject(buffer, dataPosition, posLength);
                        if (dictionary == null)
                            return null;
                        result.Add(dictionary);
                        break;

                    //name
                    case ConfigManager.previousPropStore:
                        // The leading slash is added here, so the name lookup receives "/Key"
                        // style text.
                        result.Add(PdfNames.GetMatchingName("/" + BitmapEditor.FormatAddin.IncreaseTreeNode(buffer, 0, tokenLength)));
                        break;

                    //number
                    case ConfigManager.childUrl:
                        result.Add(new PdfCosNumber(OutlineSerializer.ClearDialog(buffer, 0, tokenLength)));
                        break;

                    //string
                    case ConfigManager.rootNode:
                        // The token bytes are copied because the next RemovePath call overwrites
                        // the shared buffer.
                        byte[] tempbuffer = new byte[tokenLength];
                        Array.Copy(buffer, tempbuffer, tokenLength);
                        tempbuffer = this.pdfSecurityHandler.SortPciture(tempbuffer, (int)dataPosition, posLength);
                        // If SortPciture returns null, the element is still added, as an empty
                        // string.
                        if (tempbuffer == null)
                            tempbuffer = new byte[0];
                        PdfCosString pstring = new PdfCosString(OutlineSerializer.OpenDockingPane(tempbuffer, 0, tempbuffer.Length));
                        // The raw bytes are kept next to the converted text so binary content
                        // survives unchanged.
                        pstring.BinaryValue = tempbuffer;
                        result.Add(pstring);
                        break;

                    //boolean true
                    case ConfigManager.lineSet:
                        result.Add(new PdfCosBoolean(true));
                        break;

                    //boolean false
                    case ConfigManager.reasonDisposed:
                        result.Add(new PdfCosBoolean(false));
                        break;

                    //null
                    case ConfigManager.fontCache:
                        result.Add(PdfCosNull.FormatNode);
                        break;

                    // Any other token, such as a dictionary end or a keyword, makes the whole
                    // array invalid.
                    default:
                        return null;
                }
            }
        }

		/// <summary>
		/// Wraps ReadDictionaryContent's result in a new PdfCosDictionary, which is always a new
		/// object and never null.
		/// </summary>
		internal PdfCosDictionary ReadDictionaryObject(byte[] buffer, long dataPosition, int posLength)
		{
            PdfCosDictionary result = new PdfCosDictionary(this.ReadDictionaryContent(buffer,
                dataPosition, posLength));

			return result;
		}

        /// <summary>
        /// Called after the dictionary start token, and reads key and value pairs until the end
        /// token. It also stops early with the entries read so far when the inline-image marker
        /// test below matches. Returns null on tokenizer errors, a non-name key, an unsupported
        /// value or too deep nesting.
        /// </summary>
        internal Dictionary<PdfCosName, PdfCosObject> ReadDictionaryContent(byte[] buffer, long dataPosition, int posLength)
        {
            string keyName = null;
            PdfCosObject newObject = null;
            int eType;
            ConfigManager state;

            // keyFound makes the inner loop run again with a token already read, when reading
            // ahead after an integer turns out to belong to the next key or to the end.
            bool keyFound = true;

            if (!HasStackRoom())
                return null;

            Dictionary<PdfCosName, PdfCosObject> dictionary = new Dictionary<PdfCosName, PdfCosObject>();

            while (true)
            {
                eType = this.parser.RemovePath(buffer, out state);
                if (eType < 0)
                    return null;

                keyFound = true;

                // Each pass handles one pair; a read-ahead token set by the integer branch is
                // handled in the next pass without calling RemovePath again.
                while (keyFound)
                {
                    keyFound = false;

                    //end of dictionary
                    if (state == ConfigManager.currentLine)
                        return dictionary;

                    //inline image data begins
                    if (state == ConfigManager.captionCount && eType == 2 && buffer[0] == 73 && buffer[1] == 68)
                        return dictionary;

                    //key name expected
                    if (state != ConfigManager.previousPropStore)
                        return null;

                    // The key is turned into a string now, because reading the value overwrites
                    // the buffer.
                    keyName = BitmapEditor.FormatAddin.IncreaseTreeNode(buffer, 0, eType);

                    // The value token follows the key directly; nested values are read by
                    // recursion.
                    eType = this.parser.RemovePath(buffer, out state);
                    if (eType < 0)
                        return null;

                    switch (state)
                    {
                        case ConfigManager.syncObjectID:
                            newObject = this.ReadArrayObject(buffer, dataPosition, posLength);
                            if (newObject == null)
                                return null;
                            break;

                        case ConfigManager.node:
                            newObject = this.ReadDictionaryObject(buffer, dataPosition, posLength);
                            if (newObject == null)
                                return null;
                            break;

                        case ConfigManager.previousPropStore:
                            newObject = PdfNames.GetMatchingName("/" + BitmapEditor.FormatAddin.IncreaseTreeNode(buffer, 0, eType));
                            break;

                        case ConfigManager.childUrl:
                            newObject = new PdfCosNumber(OutlineSerializer.ClearDialog(buffer, 0, eType));
                            break;

                        case ConfigManager.rootNode:
                            // If SortPciture returns null, the entry gets an empty PdfCosString
                            // instead of being dropped.
                            byte[] tempbuffer = new byte[eType];
                            Array.Copy(buffer, tempbuffer, eType);
                            tempbuffer = this.pdfSecurityHandler.SortPciture(tempbuffer, (int)dataPosition, posLength);
                            if (tempbuffer != null)
                            {
                                newObject = new PdfCosString(OutlineSerializer.OpenDockingPane(tempbuffer, 0, tempbuffer.Length));
                                (newObject as PdfCosString).BinaryValue = tempbuffer;
                            }
                            else
                                newObject = new PdfCosString();
                            break;

                        case ConfigManager.lineSet:
                            newObject = new PdfCosBoolean(true);
                            break;

                        case ConfigManager.reasonDisposed:
                            newObject = new PdfCosBoolean(false);
                            break;

                        case ConfigManager.fontCache:
                            newObject = PdfCosNull.FormatNode;
                            break;

                        case ConfigManager.lastNames:
                            // An integer can be a plain number or the start of "num gen R", so one
                            // more token is read to decide.
                            long numObj = (long)OutlineSerializer.ClearDialog(buffer, 0, eType);
                            eType = this.parser.RemovePath(buffer, out state);
                            if (eType < 0)
                                return null;

                            //plain number, the token read ahead is processed next
                            if (state == ConfigManager.currentLine || state == ConfigManager.previousPropStore ||
                                (state == ConfigManager.captionCount && eType == 2 && buffer[0] == 73 && buffer[1] == 68))
                            {
                                // A plain number is stored at once, and keyFound with continue
                                // sends the read-ahead end, name or inline-image token back
                                // through the checks above. Example: "/W 5 /H 7 >>" stores /W = 5
                                // and then treats /H as the next key.
                                PdfCosName numberName = PdfNames.GetMatchingName("/" + keyName);
                                dictionary[numberName] = new PdfCosNumber(numObj);
                                keyFound = true;
                                continue;
                            }

                            //object reference
                            if (state == ConfigManager.lastNames)
                            {
                                // Two integers in a row must be followed by the reference marker;
                                // "/P 3 0 R" stores GroupScope(3, 0).
                                long genNum = (long)OutlineSerializer.ClearDialog(buffer, 0, eType);
                                eType = this.parser.RemovePath(buffer, out state);
                                if (eType < 0)
                                    return null;
                                if (state == ConfigManager.queryToken)
                                {
                                    newObject = new GroupScope((int)numObj, (int)genNum);
                                    break;
                                }
                            }
                            // Reached when the token after an integer is neither a plain-number
                            // terminator nor a second integer, or when the second integer is not
                            // followed by the marker, such as "/A 1 2 3".
                            return null;

                        default:
                            return null;
                    }

                    // Pairs whose key text is empty are read but not stored.
                    if (keyName != null) //if keyName = NULL object is skipped
                        if (keyName.Length > 0)
                        {
                            PdfCosName name = PdfNames.GetMatchingName("/" + keyName);
                            // The indexer overwrites, so when a key repeats, the last value wins.
                            dictionary[name] = newObject;
                        }

                    keyName = null;
                    newObject = null;
                }
            }
        }

        /// <summary>
        /// Reads one value with no object header and no stream handling, taking both integer and
        /// real-number tokens as numbers. Dictionaries become containers tagged with objectNumber;
        /// a reference or a trailing keyword is not looked for.
        /// </summary>
        internal PdfCosObject ReadPdfObject(byte[] buffer, int objectNumber)
        {
            ConfigManager state;
            PdfCosObject result = null;

            int eType = this.parser.RemovePath(buffer, out state);
            if (eType < 0)
                return null;

            switch (state)
            {
                case ConfigManager.lastNames:
                case ConfigManager.childUrl:
                    result = new PdfCosNumber(OutlineSerializer.ClearDialog(buffer, 0, eType));
                    break;

                case ConfigManager.lineSet:
                    result = new PdfCosBoolean(true);
                    break;

                case ConfigManager.reasonDisposed:
                    result = new PdfCosBoolean(false);
                    break;

                case ConfigManager.fontCache:
                    result = new PdfCosNull();
                    break;

                case ConfigManager.node:
                    // Zero is passed for position and generation, so nested strings reach
                    // SortPciture with those values.
                    Dictionary<PdfCosName, PdfCosObject> content = this.ReadDictionaryContent(buffer, 0, 0);
                    if (content == null)
                        return null;
                    PdfCosDictionaryContainer container = new PdfCosDictionaryContainer(content);
                    // Both fields get the caller's number, the same as ReadIndirectObject does for
                    // its dictionaries.
                    container.FreeMenuItem = objectNumber;
                    container.OriginalObjectNumber = objectNumber;
                    result = container;
                    break;

                case ConfigManager.syncObjectID:
                    result = this.ReadArrayObject(buffer, 0, 0);
                    if (result == null)
                        return null;
                    break;

                case ConfigManager.previousPropStore:
                    result = PdfNames.GetMatchingName("/" + BitmapEditor.FormatAddin.IncreaseTreeNode(buffer, 0, eType));
                    break;

                case ConfigManager.rootNode:
                    // Here the string bytes are converted straight from the shared buffer, without
                    // SortPciture and without keeping a binary copy.
                    result = new PdfCosString(OutlineSerializer.OpenDockingPane(buffer, 0, eType));
                    break;

                default:
                    return null;
            }

            return result;
        }

        /// <summary>
        /// Expects "number generation keyword value" and then either an end token or the stream
        /// keyword. Any deviation, including a value that is not a dictionary before the stream
        /// keyword, returns null rather than a partial object.
        /// </summary>
        internal PdfCosObject ReadIndirectObject(byte[] buffer)
        {
            PdfCosObject result = null;
            long objectNumber = 0;
            int generation = 0;
            long dataOffset = 0;
            ConfigManager state;
            int number, genNum;
            PdfBlockStream streamData = null;

            //object number
            int eType = this.parser.RemovePath(buffer, out state);
            if (eType < 0)
                return null;
            if (state != ConfigManager.lastNames)
                return null;
            // The header numbers are parsed before anything else, because nested strings and
            // stream data are processed with them.
            objectNumber = (int)OutlineSerializer.ClearDialog(buffer, 0, eType);

            //generation number
            eType = this.parser.RemovePath(buffer, out state);
            if (eType < 0)
                return null;
            if (state != ConfigManager.lastNames)
                return null;
            generation = (int)OutlineSerializer.ClearDialog(buffer, 0, eType);

            //object keyword
            eType = this.parser.RemovePath(buffer, out state);
            if (eType < 0)
                return null;
            // The state after the two header integers must be the object keyword; otherwise
            // nothing further is read.
            if (state != ConfigManager.pathEnabled)
                return null;

            eType = this.parser.RemovePath(buffer, out state);
            if (eType < 0)
                return null;

            // Set when the token after the value has already been read, so it is not read a second
            // time below.
            bool tokenRead = false;

            switch (state)
            {
                case ConfigManager.syncObjectID:
                    result = this.ReadArrayObject(buffer, objectNumber, generation);
                    if (result == null)
                        return null;
                    break;

                case ConfigManager.node:
                    result = this.ReadDictionaryObject(buffer, objectNumber, generation);
                    if (result == null)
                        return null;
                    break;

                case ConfigManager.previousPropStore:
                    result = PdfNames.GetMatchingName("/" + BitmapEditor.FormatAddin.IncreaseTreeNode(buffer, 0, eType));
                    break;

                case ConfigManager.childUrl:
                    result = new PdfCosNumber(OutlineSerializer.ClearDialog(buffer, 0, eType));
                    break;

                case ConfigManager.rootNode:
                    byte[] tempbuffer = new byte[eType];
                    Array.Copy(buffer, tempbuffer, eType);
                    tempbuffer = this.pdfSecurityHandler.SortPciture(tempbuffer, (int)objectNumber, generation);
                    if (tempbuffer != null)
                    {
                        result = new PdfCosString(OutlineSerializer.OpenDockingPane(tempbuffer, 0, tempbuffer.Length));
                        (result as PdfCosString).BinaryValue = tempbuffer;
                    }
                    else
                        result = PdfCosNull.FormatNode;
                    break;

                case ConfigManager.lineSet:
                    result = new PdfCosBoolean(true);
                    break;

                case ConfigManager.reasonDisposed:
                    result = new PdfCosBoolean(false);
                    break;

                case ConfigManager.fontCache:
                    result = PdfCosNull.FormatNode;
                    break;

                case ConfigManager.lastNames:
                    number = (int)OutlineSerializer.ClearDialog(buffer, 0, eType);
                    eType = this.parser.RemovePath(buffer, out state);
                    if (eType < 0)
                        return null;

                    // An integer directly followed by the stream keyword or the lockID token is a
                    // plain number; the read-ahead token is kept as the one that follows the
                    // value.
                    if (state == ConfigManager.keywordsHandle || state == ConfigManager.lockID)
                    {
                        result = new PdfCosNumber(number);
                        tokenRead = true;
                    }
                    else
                    {
                        //object reference
                        if (state == ConfigManager.lastNames)
                        {
                            genNum = (int)OutlineSerializer.ClearDialog(buffer, 0, eType);
                            eType = this.parser.RemovePath(buffer, out state);
                            if (eType < 0)
                                return null;
                            if (state == ConfigManager.queryToken)
                            {
                                result = new GroupScope(number, genNum);
                                break;
                            }
                        }
                        return null;
                    }
                    break;

                //empty object
                case ConfigManager.lockID:
                    // A lockID token right after the header gives a null value, and that token
                    // counts as the one read after the value.
                    result = PdfCosNull.FormatNode;
                    tokenRead = true;
                    break;

                default:
                    return null;
            }

            // For all other values, the next token decides whether stream data follows.
            if (!tokenRead)
            {
                eType = this.parser.RemovePath(buffer, out state);
                if (eType < 0)
                    return null;
            }

            //stream data follows the dictionary
            if (state == ConfigManager.keywordsHandle)
            {
                // Bytes of value 32 are skipped, then a 13 followed by a 10 is consumed as one
                // pair, so the data starts right after that line break.
                int ch = this.stream.ReadByte();
                while (ch == 32)
                    ch = this.stream.ReadByte();
                if (ch == 13)
                {
                    ch = this.stream.Peek();
                    if (ch == 10)
                        ch = this.stream.ReadByte();
                }

                // The offset is recorded before the length check, and any value above zero later
                // turns the dictionary into a stream container.
                dataOffset = this.stream.Position;
                // A missing /Length yields -1 and no data is read, but the object is still built
                // as a stream container because the offset was recorded.
                // A value before the stream keyword that is not a dictionary makes the parse fail.
                PdfCosDictionary streamDictionary = result as PdfCosDictionary;
                if (streamDictionary == null)
                    return null;
                int streamLength = streamDictionary.InsertDrive("/Length", -1);
                if (streamLength >= 0)
                    streamData = this.ReadStreamData(streamLength, (int)objectNumber, generation, this.pdfSecurityHandler, buffer);
            }

            // Dictionaries are always replaced by a container, and other value types are returned
            // as built.
            if (result.Type == PdfCosObjectType.Dictionary)
            {
                PdfCosDictionaryContainer container = null;
                // FreeResource gives the stream form, which receives the data and its start
                // offset; SaveComponent gives the plain dictionary container.
                if (dataOffset > 0)
                {
                    container = (result as PdfCosDictionary).FreeResource();
                    (container as PdfCosStream).InternalStream = streamData;
                    (container as PdfCosStream).DisableOutline = dataOffset;
                }
                else
                {
                    container = (result as PdfCosDictionary).SaveComponent();
                }

                // Both number fields get the header's object number, and the generation is stored
                // with them.
                container.FreeMenuItem = objectNumber;
                container.OriginalObjectNumber = objectNumber;
                container.RebuildStream = generation;
                result = container;
            }

            return result;
        }

        /// <summary>
        /// Copies lengthGet bytes from the stream's current position, using queue as a chunk
        /// buffer, into a new PdfBlockStream and passes it through SortPciture. A short read ends
        /// the loop early, so the result can hold fewer bytes than requested.
        /// </summary>
        internal PdfBlockStream ReadStreamData(int lengthGet, int objectNumber, int generation, PdfSecurityHandler securityHandler, byte[] queue)
        {
            int requestedLength = 0;
            int readedLength = 0;

            PdfBlockStream resultingStream = new PdfBlockStream();

            do
            {
                // Chunks are capped by the buffer size; for 10000 bytes and a 4096-byte buffer the
                // reads request 4096, 4096 and then 1808.
                requestedLength = queue.Length < lengthGet ? queue.Length : lengthGet;
                readedLength = this.stream.Read(queue, 0, requestedLength);
                resultingStream.Write(queue, 0, readedLength);

                // The loop stops when nothing remains, or when a read returns fewer bytes than
                // requested, such as at the end of the stream.
                lengthGet -= readedLength;
            }
            while (lengthGet > 0 && requestedLength == readedLength);

            // Rewound so SortPciture reads the collected bytes from the start.
            resultingStream.Position = 0;

            // The cast with "as" yields null if the handler returns a stream of another type.
            resultingStream = securityHandler.SortPciture(resultingStream, objectNumber, generation) as PdfBlockStream;

            return resultingStream;
        }

        /// <summary>
        /// Uses RuntimeHelpers.EnsureSufficientExecutionStack, which throws
        /// InsufficientExecutionStackException when the stack is nearly used up. The check turns
        /// that into false, so the recursive readers can return null instead of hitting a stack
        /// overflow, which cannot be caught.
        /// </summary>
        private static bool HasStackRoom()
        {
            try
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                return true;
            }
            catch (InsufficientExecutionStackException)
            {
                return false;
            }
        }

		#endregion
    }
}
