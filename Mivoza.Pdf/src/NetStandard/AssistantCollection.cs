/*
 * Turns the tokens from an OptionsDesigner lexer over a PdfStream into COS objects: arrays,
 * dictionaries, names, numbers, strings, booleans, nulls, DriveStack references and stream
 * objects. LoadMemory expects two integer tokens, a previousUri token and a value, and for a
 * dictionary followed by syncObjectToken it reads the raw data with LoadResource. CopyBuilder and
 * NavigateStub call each other for nested arrays and dictionaries, and DeployProject parses a
 * single value. All methods share one lexer and a caller-supplied buffer, and string and stream
 * bytes in CopyBuilder, NavigateStub, LoadMemory and LoadResource go through the current security
 * handler, keyed by object and generation number.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using System;
using System.IO;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
    internal class AssistantCollection
    {
        private PdfStream inputStream = null;
        private OptionsDesigner lexer = null;
        private PdfSecurityHandler securityHandler = null;

        internal AssistantCollection(PdfStream stream)
        {
            this.inputStream = stream;

            // The lexer is built over the same stream. LoadMemory reads stream data from
            // inputStream right after the lexer returns syncObjectToken, so the two must stay on
            // one read position.
            this.lexer = new OptionsDesigner(stream);
            // This is the default handler. Objects parsed before DisconnectBuilder replaces it
            // keep the bytes this handler produced.
            securityHandler = new DomainResolver();
        }

        internal PdfStream ProcessView { get { return this.inputStream; } }

        internal OptionsDesigner RebuildPath { get { return this.lexer; } }

        /// <summary>
        /// Settable, so a different security handler can take over. Each later string or stream
        /// parse uses whichever handler is set at that moment.
        /// </summary>
        internal PdfSecurityHandler DisconnectBuilder { get { return securityHandler; } set { this.securityHandler = value; } }

        // ARRAY: parse array

        internal PdfCosArray CopyBuilder(byte[] buffer, long objectNumber, int generationNumber)
        {
            // Collects array elements until a nodeList token. Integers are held back in number and
            // generation, counted by num_count, because two of them followed by a
            // userDataCollection token form a DriveStack reference rather than two numbers.
            // objectNumber and generationNumber are only passed on to the security handler and to
            // nested parses.
            int number = 0;
            int generation = 0;
            int num_count = 0;

            NetworkConverter state;

            PdfCosArray arr = new PdfCosArray();

            for (; ; )
            {
                // Each call leaves the next token's bytes at the start of buffer and returns their
                // count, so they must be used before the next call. A negative count fails the
                // whole array.
                int size = this.lexer.LoadMemory(buffer, out state);
                if (size < 0) { return null; }

                // Any token that is neither an integer nor userDataCollection first flushes the
                // held integers as plain numbers, in order. For example, 5 7 followed by a name
                // yields 5, 7 and then the name.
                if (state != NetworkConverter.categoryInstance && state != NetworkConverter.userDataCollection)
                {
                    if (num_count > 0)
                        arr.Add(new PdfCosNumber(number));
                    if (num_count > 1)
                        arr.Add(new PdfCosNumber(generation));
                    num_count = 0;
                }

                // A third integer in a row slides the window and emits the oldest. Tracing 1 2 3
                // then nodeList: 1 is added here, 2 and 3 become the pending pair, and the flush
                // above adds them, giving [1, 2, 3]. With userDataCollection instead, the result
                // is 1 and the reference 2 3.
                if (state == NetworkConverter.categoryInstance && num_count == 2)
                {
                    arr.Add(new PdfCosNumber(number));
                    number = generation;
                    num_count--;
                }

                switch (state)
                {
                    // These tokens, and any token without a case, leave the switch and hit the
                    // break after it, so the array parse returns null.
                    case NetworkConverter.pathPosition:
                        break;

                    case NetworkConverter.previousUri:
                        break;

                    case NetworkConverter.optionsLength:
                        break;

                    case NetworkConverter.addressDisposed:
                        break;

                    case NetworkConverter.pathDisposed:
                        break;

                    case NetworkConverter.colorSet:
                        break;

                    // This is the only place an array is returned, and HideActivator is cleared on
                    // it first.
                    case NetworkConverter.nodeList:
                        {
                            arr.HideActivator = false;
                            return arr;
                        }
                    case NetworkConverter.categoryInstance:
                        {
                            // num_count is only 0 or 1 here, since the sliding step above lowers a
                            // count of 2 before the switch.
                            if (num_count == 0)
                                number = (int)TreeNodeSettings.ProcessView(buffer, 0, size);

                            if (num_count == 1)
                                generation = (int)TreeNodeSettings.ProcessView(buffer, 0, size);

                            num_count++;
                            continue;
                        }
                    case NetworkConverter.userDataCollection:
                        {
                            // userDataCollection is valid only right after exactly two integers.
                            // With fewer, the whole array parse fails.
                            if (num_count != 2)
                                return null;

                            else
                            {
                                arr.Add(new DriveStack(number, generation));
                                num_count = 0;
                            }
                            continue;
                        }
                    case NetworkConverter.containerList:
                        // Nested arrays and dictionaries are parsed recursively with the same
                        // object and generation numbers. A failed nested parse fails this one too.
                        PdfCosArray arr_child = CopyBuilder(buffer, objectNumber, generationNumber);
                        if (arr_child == null) { return null; }
                        arr.Add(arr_child);
                        continue;

                    case NetworkConverter.addressSet:
                        PdfCosDictionary dict_child = CloneServer(buffer, objectNumber, generationNumber);
                        if (dict_child == null) { return null; }
                        arr.Add(dict_child);
                        continue;

                    case NetworkConverter.rootFilter:
                        // The token text gets a leading slash before the PdfNames lookup, so names
                        // are matched in their slashed form.
                        arr.Add(PdfNames.GetMatchingName("/" + AssemblyOptions.IncreaseAssembly.DeployProject(buffer, 0, size)));
                        continue;

                    case NetworkConverter.fontEnabled:
                        arr.Add(new PdfCosNumber(TreeNodeSettings.ProcessView(buffer, 0, size)));
                        continue;

                    case NetworkConverter.sessionInstance:
                        // The bytes are copied out because the next lexer call reuses buffer. They
                        // then go to the security handler with this object's number cast to int
                        // and its generation. A null result is kept as an empty string.
                        byte[] buf = new byte[size];
                        System.Array.Copy(buffer, buf, size);

                        buf = this.securityHandler.SortPciture(buf, (int)objectNumber, generationNumber);
                        if (buf == null)
                            buf = new byte[0];

                        // BinaryValue keeps the handler's bytes alongside the converted text
                        // value.
                        PdfCosString str = new PdfCosString(TreeNodeSettings.ConnectPage(buf, 0, buf.Length));

                        str.BinaryValue = buf;

                        arr.Add(str);
                        continue;

                    case NetworkConverter.rootId:
                        arr.Add(new PdfCosBoolean(true));
                        continue;

                    case NetworkConverter.parentUrl:
                        arr.Add(new PdfCosBoolean(false));
                        continue;

                    case NetworkConverter.outputDisposed:
                        // The shared PdfCosNull.FormatNode instance is added rather than a new
                        // null object.
                        arr.Add(PdfCosNull.FormatNode);
                        continue;

                    default:
                        break;
                }

                // Reached only from the cases that break, which ends the loop and gives null.
                break;
            }

            return null;
        }

        // DICTIONARY / STREAM:

        internal PdfCosDictionary CloneServer(byte[] buffer, long objectNumber, int generationNumber)
        {
            // Wraps the raw map. A null map from NavigateStub gives a null result, so callers check
            // for failure themselves.
            var map = NavigateStub(buffer, objectNumber, generationNumber);
            if (map == null) { return null; }
            var dict = new PdfCosDictionary(map);

            return dict;
        }

        /// <summary>
        /// Reads key/value pairs until an addressDisposed token, or a two-byte cancelCache token
        /// with bytes 73 and 68, closes the dictionary. Both return the entries read so far. Keys
        /// must be rootFilter tokens, or the parse fails. The inner while loop lets a token already
        /// read while deciding a value be handled again as the next key, which happens after a lone
        /// integer value.
        /// </summary>
        internal Dictionary<PdfCosName, PdfCosObject> NavigateStub(byte[] buffer, long objectNumber, int generationNumber)
        {
            NetworkConverter state;

            string key = null;
            PdfCosObject val = null;
            int size;

            long number;
            long generation;

            // Setting expect_key to 1 reruns the inner loop on the current token without reading a
            // new one. It is reset to 0 at the start of each pass, so the usual path reads one
            // fresh token per entry.
            int expect_key = 1;

            Dictionary<PdfCosName, PdfCosObject> dict = new Dictionary<PdfCosName, PdfCosObject>();

            for (; ; )
            {
                size = this.lexer.LoadMemory(buffer, out state);
                if (size < 0) { return null; }

                expect_key = 1;
                while (expect_key == 1)
                {
                    expect_key = 0;
                    if (state == NetworkConverter.addressDisposed)
                    {
                        return dict;
                    }

                    // The bytes are compared raw, so only a token of exactly these two bytes ends
                    // the dictionary this way.
                    if (state == NetworkConverter.cancelCache && size == 2 && buffer[0] == 73 && buffer[1] == 68)
                    {
                        return dict;
                    }

                    if (state != NetworkConverter.rootFilter)
                        return null; // key must be a name

                    // The key text is kept without a slash; it gets one only when the entry is
                    // stored.
                    key = AssemblyOptions.IncreaseAssembly.DeployProject(buffer, 0, size);

                    size = this.lexer.LoadMemory(buffer, out state);
                    if (size < 0) { return null; }

                    // dict object

                    switch (state)
                    {
                        // ARRAY:

                        case NetworkConverter.containerList:
                            val = CopyBuilder(buffer, objectNumber, generationNumber);
                            if (val == null) { return null; }
                            break;
                        // DICTIONARY:

                        case NetworkConverter.addressSet:
                            val = CloneServer(buffer, objectNumber, generationNumber);
                            if (val == null) { return null; }
                            break;
                        // CONVERT INTO THE NAME OBJECT:

                        case NetworkConverter.rootFilter:
                            val = PdfNames.GetMatchingName("/" + AssemblyOptions.IncreaseAssembly.DeployProject(buffer, 0, size));
                            break;
                        // CONVERT INTO THE NUMBER OBJECT (INTEGER):

                        case NetworkConverter.fontEnabled:
                            val = new PdfCosNumber(TreeNodeSettings.ProcessView(buffer, 0, size));
                            break;
                        // CONVERT INTO THE STRING OBJECT:

                        case NetworkConverter.sessionInstance:
                            byte[] buf = new byte[size];
                            System.Array.Copy(buffer, buf, size);

                            // Unlike arrays, a null handler result here gives a new empty
                            // PdfCosString with no BinaryValue set.
                            buf = this.securityHandler.SortPciture(buf, (int)objectNumber, generationNumber);
                            if (buf != null)
                            {
                                val = new PdfCosString(TreeNodeSettings.ConnectPage(buf, 0, buf.Length));
                                (val as PdfCosString).BinaryValue = buf;
                            }
                            else
                                val = new PdfCosString();

                            break;
                        // SET BOOLEAN TRUE:

                        case NetworkConverter.rootId:
                            val = new PdfCosBoolean(true);
                            break;
                        // SET BOOLEAN FALSE:

                        case NetworkConverter.parentUrl:
                            val = new PdfCosBoolean(false);
                            break;
                        // SET NULL OBJECT:

                        case NetworkConverter.outputDisposed:
                            val = PdfCosNull.FormatNode;
                            break;
                        // REFERENCE:

                        case NetworkConverter.categoryInstance:

                            // An integer may be a plain value or the start of a reference, so one
                            // more token is read to decide. Example: /Count 3 /Kids stores 3 and
                            // then handles /Kids as the next key, while /Parent 4 0 followed by
                            // userDataCollection stores DriveStack(4, 0).
                            number = (long)TreeNodeSettings.ProcessView(buffer, 0, size);

                            size = this.lexer.LoadMemory(buffer, out state);
                            if (size < 0) { return null; }

                            // check if it is the end of the dictionary:

                            if (state == NetworkConverter.addressDisposed || state == NetworkConverter.rootFilter ||
                                (state == NetworkConverter.cancelCache && size == 2 && buffer[0] == 73 && buffer[1] == 68))
                            {
                                // The lone integer is stored at once as a number. Setting
                                // expect_key with continue then reruns the inner loop on the token
                                // just read, which either closes the dictionary or becomes the
                                // next key.
                                PdfCosName val_name = PdfNames.GetMatchingName("/" + key);
                                dict[val_name] = new PdfCosNumber((double)number);

                                expect_key = 1;
                                continue;
                            }

                            // A second integer must be followed by userDataCollection to form a
                            // reference.
                            if (state == NetworkConverter.categoryInstance)
                            {
                                generation = (long)TreeNodeSettings.ProcessView(buffer, 0, size);
                                size = this.lexer.LoadMemory(buffer, out state);
                                if (size < 0) { return null; }

                                if (state == NetworkConverter.userDataCollection)
                                {
                                    val = new DriveStack((int)number, (int)generation);
                                    break;
                                }
                            }
                            // Reached when the reference pattern is incomplete, so the whole
                            // dictionary parse fails. This covers a lone integer followed by any
                            // token other than the closing tokens or a name.
                            return null;

                        default: return null;
                    }

                    // Entries with an empty key are dropped. A repeated key overwrites the earlier
                    // value because the indexer assigns rather than adds.
                    if (key != null)
                    {
                        if (key.Length > 0)
                        {
                            PdfCosName name = PdfNames.GetMatchingName("/" + key);
                            dict[name] = val;
                        }
                    }

                    key = null;
                    val = null;
                }
            }
        }


        /// <summary>
        /// Parses one value from the next token, and objectNumber only labels a resulting
        /// dictionary. Both categoryInstance and fontEnabled become numbers, so two integers are
        /// not joined into a reference. Nested arrays and dictionaries are parsed with object and
        /// generation number 0.
        /// </summary>
        internal PdfCosObject DeployProject(byte[] buffer, int objectNumber)
        {
            PdfCosObject obj = null;
            NetworkConverter state;
            int size = this.lexer.LoadMemory(buffer, out state);
            if (size < 0) { return null; }

            switch (state)
            {
                // number:
                case NetworkConverter.categoryInstance:
                // real:
                case NetworkConverter.fontEnabled:
                    {
                        obj = new PdfCosNumber(TreeNodeSettings.ProcessView(buffer, 0, size));
                        break;
                    }
                //not number:
                case NetworkConverter.rootId:
                    {
                        obj = new PdfCosBoolean(true);
                        break;
                    }
                case NetworkConverter.parentUrl:
                    {
                        obj = new PdfCosBoolean(false);
                        break;
                    }
                case NetworkConverter.outputDisposed:
                    {
                        // A new PdfCosNull is created here, where the other methods use the shared
                        // PdfCosNull.FormatNode.
                        obj = new PdfCosNull();
                        break;
                    }
                case NetworkConverter.containerList:
                    {
                        obj = CopyBuilder(buffer, 0L, 0);
                        if (obj == null)
                            return null;
                        break;
                    }
                case NetworkConverter.addressSet:
                    {
                        Dictionary<PdfCosName, PdfCosObject> dict = NavigateStub(buffer, 0L, 0);
                        if (dict == null)
                            return null;
                        // A dictionary comes back as a PdfCosDictionaryContainer with objectNumber
                        // in both ResolveBookmark and OriginalObjectNumber. No stream check
                        // follows.
                        obj = new PdfCosDictionaryContainer(dict);
                        (obj as PdfCosDictionaryContainer).ResolveBookmark = objectNumber;
                        (obj as PdfCosDictionaryContainer).OriginalObjectNumber = objectNumber;
                        break;
                    }
                case NetworkConverter.rootFilter:
                    {
                        obj = PdfNames.GetMatchingName("/" + AssemblyOptions.IncreaseAssembly.DeployProject(buffer, 0, size));
                        break;
                    }
                case NetworkConverter.sessionInstance:
                    {
                        // The string is converted straight from buffer, with no security handler
                        // call and no BinaryValue.
                        obj = new PdfCosString(TreeNodeSettings.ConnectPage(buffer, 0, size));
                        break;
                    }
                default:
                    {
                        return null;
                    }
            }

            return obj;
        }

        //DEPEND ON PARSING TYPE:

        internal PdfCosObject LoadMemory(byte[] buffer)
        {
            // Parses a whole numbered object: two integer tokens give the number and generation,
            // then a previousUri token, then the value. If the token after the value is
            // syncObjectToken and the value is a dictionary, the data that follows is read and the
            // dictionary becomes a stream object. A dictionary without that token becomes a plain
            // container, and both kinds are stamped with the number and generation.
            PdfCosObject obj = null;

            long number = 0;
            int generation = 0;

            long offset = 0;

            NetworkConverter state;

            PdfBlockStream stream = null;

            int size = this.lexer.LoadMemory(buffer, out state);
            if (size < 0) { return null; }

            // trailer dictionary number:

            if (state != NetworkConverter.categoryInstance)
                return null;

            // The value goes through an int cast before widening to long, so only numbers in int
            // range are kept exactly.
            number = (int)TreeNodeSettings.ProcessView(buffer, 0, size);

            size = this.lexer.LoadMemory(buffer, out state);
            if (size < 0) { return null; }

            if (state != NetworkConverter.categoryInstance)
                return null;

            generation = (int)TreeNodeSettings.ProcessView(buffer, 0, size);

            size = this.lexer.LoadMemory(buffer, out state);
            if (size < 0) { return null; }

            if (state != NetworkConverter.previousUri)
                return null;

            size = this.lexer.LoadMemory(buffer, out state);
            if (size < 0) { return null; }

            // Set when the token after the value was already read while deciding the value. The
            // stream check below then uses that token instead of reading another.
            bool expect_token = false;

            switch (state)
            {
                // ARRAY:
                case NetworkConverter.containerList:
                    obj = CopyBuilder(buffer, number, generation);
                    if (obj == null) { return null; }
                    break;
                // DICTIONARY:
                case NetworkConverter.addressSet:
                    obj = CloneServer(buffer, number, generation);
                    if (obj == null) { return null; }
                    break;
                // CONVERT INTO THE NAME OBJECT:
                case NetworkConverter.rootFilter:
                    obj = PdfNames.GetMatchingName("/" + AssemblyOptions.IncreaseAssembly.DeployProject(buffer, 0, size));
                    break;
                // CONVERT INTO THE NUMBER OBJECT (INTEGER):
                case NetworkConverter.fontEnabled:
                    obj = new PdfCosNumber(TreeNodeSettings.ProcessView(buffer, 0, size));
                    break;
                // CONVERT INTO THE STRING OBJECT:
                case NetworkConverter.sessionInstance:
                    byte[] buf = new byte[size];
                    System.Array.Copy(buffer, buf, size);

                    buf = securityHandler.SortPciture(buf, (int)number, generation);
                    if (buf != null)
                    {
                        obj = new PdfCosString(TreeNodeSettings.ConnectPage(buf, 0, buf.Length));
                        (obj as PdfCosString).BinaryValue = buf;
                    }
                    else
                        obj = PdfCosNull.FormatNode;

                    break;
                // SET BOOLEAN TRUE:
                case NetworkConverter.rootId:
                    obj = new PdfCosBoolean(true);
                    break;
                // SET BOOLEAN FALSE:
                case NetworkConverter.parentUrl:
                    obj = new PdfCosBoolean(false);
                    break;
                // SET NULL OBJECT:
                case NetworkConverter.outputDisposed:
                    obj = PdfCosNull.FormatNode;
                    break;
                // REFERENCE:
                case NetworkConverter.categoryInstance:

                    // An integer value needs one more token. A following syncObjectToken or
                    // optionsLength means a plain number, and that token is kept for the stream
                    // check; a second integer then userDataCollection gives a reference. Example:
                    // 12 0 previousUri 7 followed by optionsLength returns PdfCosNumber 7.
                    int number1 = (int)TreeNodeSettings.ProcessView(buffer, 0, size);

                    size = this.lexer.LoadMemory(buffer, out state);
                    if (size < 0) { return null; }

                    if (state == NetworkConverter.syncObjectToken || state == NetworkConverter.optionsLength)
                    {
                        obj = new PdfCosNumber(number1);
                        expect_token = true;
                        break;
                    }

                    else if (state == NetworkConverter.categoryInstance)
                    {
                        int generation1 = (int)TreeNodeSettings.ProcessView(buffer, 0, size);
                        size = this.lexer.LoadMemory(buffer, out state);
                        if (size < 0) { return null; }

                        if (state == NetworkConverter.userDataCollection)
                        {
                            obj = new DriveStack(number1, generation1);
                            break;
                        }
                    }
                    // Any other sequence after the integer fails the whole object.
                    return null;

                // EMPTY OBJECT:
                case NetworkConverter.optionsLength:
                    // An optionsLength with no value before it yields the shared null object, and
                    // that token counts as already read.
                    obj = PdfCosNull.FormatNode;
                    expect_token = true;
                    break;

                // ERROR:
                default:
                    return null;
            }

            if (!expect_token)
            {
                size = this.lexer.LoadMemory(buffer, out state);
                if (size < 0) { return null; }
            }

            // check for stream keyword:

            if (state == NetworkConverter.syncObjectToken)
            {
                // skip single end of line character (carriage return, line feed, or both):

                int code = this.inputStream.ReadByte();
                while (code == 32) code = this.inputStream.ReadByte(); // hack for bugged generators

                // After the spaces, one byte is always consumed. A 13 also takes a directly
                // following 10, checked with Peek, while a 10 or any other byte is consumed alone,
                // so the data starts right after that byte.
                if (code == 13)
                {
                    code = this.inputStream.Peek();
                    if (code == 10)
                        code = this.inputStream.ReadByte();
                }
                // offset is the absolute position of the first data byte and is stored as
                // ListBuilder. A position of 0 is treated below as no stream.
                offset = this.inputStream.Position;

                // -1 is the fallback when /Length is absent, and then no data is read. The offset
                // is still positive, so a stream object is still built, with InternalStream left
                // null. A value before the stream keyword that is not a dictionary makes the
                // parse fail.
                PdfCosDictionary streamDictionary = obj as PdfCosDictionary;
                if (streamDictionary == null) { return null; }
                int length = streamDictionary.InsertDrive("/Length", -1);

                if (length >= 0)
                {
                    // LoadResource reads length bytes from inputStream and uses buffer as scratch
                    // space, overwriting the token bytes held there.
                    stream = LoadResource(length, (int)number, generation, securityHandler, buffer);
                }
            }
            else if (state == NetworkConverter.optionsLength)
            {
                // Both remaining branches set offset to 0, and the token after the value is not
                // checked further. The object is returned without stream data.
                offset = 0;
            }
            else
            {
                offset = 0;
            }

            // check if opened dictionary is stream and make object stream or save dictionary:

            if (obj.Type == PdfCosObjectType.Dictionary)
            {
                // A positive offset turns the dictionary into a stream object through
                // FreeResource, carrying the data stream and its start position; otherwise
                // SaveComponent gives a plain container. Non-dictionary values are returned as
                // they are, without object or generation numbers.
                PdfCosDictionaryContainer strm = null;
                if (offset > 0)
                {
                    strm = (obj as PdfCosDictionary).FreeResource();
                    (strm as PdfCosStream).InternalStream = stream;
                    (strm as PdfCosStream).ListBuilder = offset;
                }
                else
                {
                    strm = (obj as PdfCosDictionary).SaveComponent();
                }
                // ResolveBookmark and OriginalObjectNumber both get the object number read at the
                // start, and SearchNetwork gets the generation.
                strm.ResolveBookmark = number;
                strm.OriginalObjectNumber = number;
                strm.SearchNetwork = generation;


                obj = strm;
            }

            return obj;
        }

        /// <summary>
        /// Copies length bytes from inputStream into a new PdfBlockStream in chunks no larger than
        /// buffer. For example, length 10000 with a 4096-byte buffer reads 4096, 4096 and 1808. A
        /// length of 0 makes one zero-byte read and stops.
        /// </summary>
        internal PdfBlockStream LoadResource(int length, int objectNumber, int generationNumber, PdfSecurityHandler handler, byte[] buffer)
        {
            int num = 0;
            int n = 0;
            PdfBlockStream str = new PdfBlockStream();
            do
            {
                num = buffer.Length < length ? buffer.Length : length;
                // A read returning fewer bytes than asked ends the loop, so input that runs out
                // leaves fewer than length bytes and raises no error.
                n = this.inputStream.Read(buffer, 0, num);

                str.Write(buffer, 0, n);

                length -= n;
            } while (length > 0 && num == n);

            // Rewound so the handler sees the data from its start. Its result is cast with as, so
            // a handler returning any Stream type other than PdfBlockStream gives null here.
            str.Position = 0;
            str = handler.SortPciture((Stream)str, objectNumber, generationNumber) as PdfBlockStream;

            return str;
        }
    }
}
