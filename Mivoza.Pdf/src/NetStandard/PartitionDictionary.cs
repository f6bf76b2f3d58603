/*
 * Reads the table directory of a font stream and keys its entries by tag name. CloseRegistry reads
 * the first tag. If that tag is the collection tag, it reads the font count and offset list, seeks
 * to the font chosen by DeployBookmark and rereads the tag there. Then it reads the four header
 * counts and one directory entry per table. InsertProject later looks entries up by tag.
 */
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
   internal class PartitionDictionary : DriveSerializer
   {
      /// <summary>
      /// Index into a collection; it must be set through DeployBookmark before CloseRegistry runs,
      /// and it is ignored for a single font.
      /// </summary>
      private int fontIndex;
      internal PartitionDictionary(Stream stream)
      {
         this.fontEnabled = stream;
      }

      internal int DeployBookmark
      {
         get { return fontIndex; }
         set { fontIndex = value; }
      }

      protected override void CloseRegistry()
      {
         bool isValid = true;

         if (fontEnabled != null)
         {
            this.userDataCollection = new BinaryReader(fontEnabled);
            uint trueTag = 0x74727565;
            uint ottoTag = 0x4F54544F;
            uint collectionTag = 0x74746366;

            uint tag = BuildToolbox(userDataCollection);

            // Collection header layout: tag, a skipped version, the font count, then one offset
            // per font.
            if (tag == collectionTag)
            {
               BuildToolbox(userDataCollection); //skip version

               uint fontCount = BuildToolbox(userDataCollection);

               // Checked before allocating offsets, so an index equal to the count or negative
               // throws instead of reading past the list.
               if (this.fontIndex < 0 || this.fontIndex >= fontCount)
               {
                  throw new ArgumentOutOfRangeException("fontIndex", "Font index cannot be less than zero or greater than number of fonts in the collection.");
               }

               uint[] offsets = new uint[(int)fontCount];

               for (int index = 0; index < fontCount; index++)
               {
                  offsets[index] = BuildToolbox(userDataCollection);
               }

               userDataCollection.BaseStream.Seek(offsets[fontIndex], SeekOrigin.Begin);

               tag = BuildToolbox(userDataCollection);
            }

            pathPosition = new OffsetTable();
            //read SFNT version
            pathPosition.SfntVersion = ((float)((tag))) / 0x010000;

            // Accepted when the version is 1 or the tag matches either named tag constant;
            // anything else marks the stream invalid.
            if (((float)pathPosition.SfntVersion) == 1 || tag == trueTag || tag == ottoTag)
            {
               pathPosition.NumTables = ProcessDevice(userDataCollection);
               pathPosition.SearchRange = ProcessDevice(userDataCollection);
               pathPosition.EntryRange = ProcessDevice(userDataCollection);
               pathPosition.RangeShift = ProcessDevice(userDataCollection);

               //read table directory
               outputDisposed = new Dictionary<string, DirectoryEntry>();

               for (int i = 0; i < pathPosition.NumTables; i++)
               {
                  DirectoryEntry entry = new DirectoryEntry();
                  entry.Tag = BuildToolbox(userDataCollection);
                  entry.CheckSum = BuildToolbox(userDataCollection);
                  entry.Offset = BuildToolbox(userDataCollection);
                  entry.Length = BuildToolbox(userDataCollection);

                  // Entries are keyed by TagName, so a repeated tag replaces the earlier entry.
                  this.QuotePciture[entry.TagName] = entry;
               }
            }
            else
            {
               isValid = false;
            }
         }

         // A null stream leaves isValid true, so RebuildXmlFile still runs; an unrecognised tag
         // skips it and keeps the reader.
         if (isValid)
         {
            RebuildXmlFile();
            this.userDataCollection = null;
         }
      }

      /// <summary>
      /// Returns null when the tag has no entry, so callers must check the result.
      /// </summary>
      protected override DirectoryEntry InsertProject(string tagName)
      {
         DirectoryEntry entry = null;

         if (this.QuotePciture.ContainsKey(tagName))
         {
            entry = this.QuotePciture[tagName];
         }

         return entry;
      }
   }
}
