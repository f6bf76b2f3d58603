/*
 * Turns a binary font-metrics stream into an XmlFileSettings record. ConnectPage wraps the stream
 * in a BitmapAttribute reader and reads the fixed header from the current position. It then seeks
 * to the extended-metrics block, the face name and the width table, using absolute offsets taken
 * from that header. The header must be read first, because every later read depends on its offsets
 * and on its first and last character codes. When the stored face name is empty, the file name
 * given to the constructor supplies the family name.
 */
using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
   internal class ConditionStream
   {
      /// <summary>
      /// File name kept only as the fallback source for the family name when the stream's face name
      /// is empty.
      /// </summary>
      protected string categoryInstance;

      internal ConditionStream(string fileName)
      {
         this.categoryInstance = fileName;
      }

      /// <summary>
      /// The stream must be positioned at the header start, because ReadHeader does not seek; the
      /// later reads seek from the stream's beginning.
      /// </summary>
      internal XmlFileSettings ConnectPage(Stream stream)
      {

         BitmapAttribute bstrm = new BitmapAttribute(stream);

         PartitionLoader pfmHeader = ReadHeader(bstrm);

         SelectionSite extMetrics = ReadExtendedMetrics(bstrm, pfmHeader.filterID);

         string familyName = ReadFaceName(bstrm, pfmHeader.rootUrl);

         // Fallback takes the text between the last backslash and the last dot, e.g.
         // "C:\fonts\Arial.pfm" gives index1 = 9 and index2 = 14, so "Arial". With no backslash it
         // starts at 0, and with no dot it runs to the end.
         if (familyName == "")
         {
            int index1 = this.categoryInstance.LastIndexOf(@"\");
            index1 = index1 == -1 ? 0 : index1 + 1;

            int index2 = this.categoryInstance.LastIndexOf(".");
            index2 = index2 == -1 ? this.categoryInstance.Length : index2;

            familyName = this.categoryInstance.Substring(index1, index2 - index1);
         }

         // One width per character code from pathDisposed to colorSet inclusive, read from the
         // offset in generatorHandle.
         int[] widths = ReadWidths(bstrm, pfmHeader.generatorHandle, pfmHeader.pathDisposed, pfmHeader.colorSet);

         XmlFileSettings nfo = new XmlFileSettings();
         nfo.CloseRegistry = familyName;
         // Set when bit 0 of addressDisposed is on, or when containerList equals nodeList.
         nfo.QuotePciture = (pfmHeader.addressDisposed & 0x0001) == 0x0001 || pfmHeader.containerList == pfmHeader.nodeList;
         nfo.AllocateTemplate = pfmHeader.optionsLength;
         nfo.ChangeBookmark = extMetrics.userDataCollection;
         nfo.BatchBuildFile = extMetrics.pathPosition;
         // Four values: -20 or -100 depending on QuotePciture, then -(pathPosition + 5), nodeList
         // + 10 and optionsLength + 5; e.g. pathPosition 700 gives -705.
         nfo.AllocatePlugin = new double[4] { (nfo.QuotePciture) ? -20 : -100, -(extMetrics.pathPosition + 5), pfmHeader.nodeList + 10, pfmHeader.optionsLength + 5 };
         // Stored value is scaled down by ten, so 125 becomes 12.5.
         nfo.DetachNetwork = ((float)extMetrics.previousUri) / 10;
         nfo.SearchTemplate = 80;
         nfo.NavigateContext = extMetrics.rootId;
         nfo.SplitMenu = pfmHeader.pathDisposed;
         nfo.RebuildXmlFile = pfmHeader.colorSet;

         double s = 0;

         // Copies widths into ReduceDrive indexed by character code; e.g. codes 32..255 give 224
         // widths, and widths[0] belongs to code 32. s keeps the width of code 0x20, or stays 0
         // when 0x20 lies outside the range.
         for (int c = pfmHeader.pathDisposed; c <= pfmHeader.colorSet; c++)
         {
            nfo.ReduceDrive[c] = widths[c - pfmHeader.pathDisposed];

            if (c == 0x20)
            {
               s = widths[c - pfmHeader.pathDisposed];
            }
         }

         nfo.ReplaceSymbol = s;

         return nfo;
      }

      /// <summary>
      /// C# object initializers run in textual order, so the order of assignments below is the
      /// order of fields in the stream; reordering them would misread every later field.
      /// NavigateStub(60) consumes a 60-byte block.
      /// </summary>
      private PartitionLoader ReadHeader(EditorTable reader)
      {
         PartitionLoader h = new PartitionLoader
         {
            categoryInstance = reader.ProcessView(),
            fontEnabled = reader.DisconnectBuilder(),
            userDataCollection = reader.NavigateStub(60),
            rootId = reader.ProcessView(),
            parentUrl = reader.ProcessView(),
            pathPosition = reader.ProcessView(),
            previousUri = reader.ProcessView(),
            optionsLength = reader.ProcessView(),
            outputDisposed = reader.ProcessView(),
            syncObjectToken = reader.ProcessView(),
            childId = (byte)reader.CopyBuilder(),
            variable = (byte)reader.CopyBuilder(),
            parentQuery = (byte)reader.CopyBuilder(),
            cancelCache = reader.ProcessView(),
            variableDisposed = (byte)reader.CopyBuilder(),
            nodeToken = reader.ProcessView(),
            addressSet = reader.ProcessView(),
            addressDisposed = (byte)reader.CopyBuilder(),
            containerList = reader.ProcessView(),
            nodeList = reader.ProcessView(),
            pathDisposed = (byte)reader.CopyBuilder(),
            colorSet = (byte)reader.CopyBuilder(),
            rootFilter = (byte)reader.CopyBuilder(),
            sessionInstance = (byte)reader.CopyBuilder(),
            lineToken = reader.ProcessView(),
            nameID = reader.DisconnectBuilder(),
            messageInstance = reader.DisconnectBuilder(),
            nextOptions = reader.DisconnectBuilder(),
            handlerLength = reader.DisconnectBuilder(),
            parentWrapper = reader.ProcessView(),
            filterID = reader.DisconnectBuilder(),
            generatorHandle = reader.DisconnectBuilder(),
            containerEnabled = reader.DisconnectBuilder(),
            nextOutput = reader.DisconnectBuilder(),
            categoryHeader = reader.DisconnectBuilder(),
            rootUrl = reader.DisconnectBuilder()

         };

         return h;
      }

      /// <summary>
      /// Seeks to an absolute offset from the start of the stream, then reads a fixed sequence
      /// whose order matches the initializer order.
      /// </summary>
      private SelectionSite ReadExtendedMetrics(EditorTable reader, long offset)
      {
         reader.CloneServer.Seek(offset, SeekOrigin.Begin);
         SelectionSite a = new SelectionSite()
         {
            categoryInstance = reader.ProcessView(),
            fontEnabled = reader.NavigateStub(12),
            userDataCollection = reader.ProcessView(),
            rootId = reader.ProcessView(),
            parentUrl = reader.ProcessView(),
            pathPosition = reader.ProcessView(),
            previousUri = reader.CloseAspect(),
            optionsLength = reader.CloseAspect(),
            outputDisposed = reader.CloseAspect(),
            syncObjectToken = reader.CloseAspect(),
            childId = reader.CloseAspect(),
            variable = reader.CloseAspect(),
            parentQuery = reader.CloseAspect()

         };
         return a;
      }

      /// <summary>
      /// Reads a 256-byte block and decodes bytes up to the first zero; if there is no zero, all
      /// 256 bytes are decoded, and an immediate zero yields "", which triggers the file-name
      /// fallback.
      /// </summary>
      private string ReadFaceName(EditorTable reader, long offset)
      {
         reader.CloneServer.Seek(offset, SeekOrigin.Begin);
         byte[] familyName = reader.NavigateStub(256);
         int i = 0;
         for (; i < 256; i++)
         {
            if (familyName[i] == 0)
            {
               break;
            }
         }

         return AssemblyOptions.IncreaseAssembly.DeployProject(familyName, 0, i);
      }

      private int[] ReadWidths(EditorTable reader, long offset, byte firstChar, byte lastChar)
      {
         // Sized lastChar - firstChar + 1, so equal codes still give one width.
         int[] widths = new int[lastChar - firstChar + 1];
         reader.CloneServer.Seek(offset, SeekOrigin.Begin);

         for (int i = 0; i < widths.Length; i++)
         {
            widths[i] = reader.ProcessView();
         }
         return widths;
      }

   }
}
