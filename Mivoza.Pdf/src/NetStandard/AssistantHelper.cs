/*
 * Reads the offset table and table directory of a font from the stream given to the constructor,
 * choosing one member by index when the stream starts with the collection tag. ClonePackage wraps
 * the stream in a BinaryReader, reads header values through ReplaceActivator and DeleteTemplate,
 * fills an OffsetTable and stores one DirectoryEntry per table under its TagName through
 * PrintBitmap. IncreaseMemory later looks those entries up by name. ReplaceResource must be set
 * before ClonePackage runs on a collection, since it picks which directory offset to seek to.
 */
namespace Mivoza.Pdf.NetStandard
{
	using System.IO;
	using System.Collections.Generic;
	using Graphics.Fonts.TrueType;

	internal class AssistantHelper : FunctionTable
	{
		/// <summary>
		/// Zero-based index of the font to read inside a collection; ClonePackage throws when it is
		/// below zero or at or above the font count.
		/// </summary>
		private int categoryEnabled;

		internal AssistantHelper(Stream inputStream)
		{
			childUrl = inputStream;
		}

		internal int ReplaceResource
		{
			get
			{
				return categoryEnabled;
			}
			set
			{
				categoryEnabled = value;
			}
		}

		protected override void ClonePackage()
		{
			bool read = true;

			const uint TrueTypeSignature = 0x74727565;
			const uint OpenTypeSignature = 0x4F54544F;
			const uint TrueTypeCollection = 0x74746366;

			if (childUrl != null)
			{
				queryToken = new BinaryReader(childUrl);
				// The first value decides between a collection header and a single-font offset
				// table.
				uint tag = uint.Parse(ReplaceActivator(queryToken).ToString());

				if (tag == TrueTypeCollection)
				{
					// This value is read only to move the reader on to the font count.
					uint unused = uint.Parse(ReplaceActivator(queryToken).ToString());

					uint numFonts = uint.Parse(ReplaceActivator(queryToken).ToString());

					if (categoryEnabled < 0 || categoryEnabled >= numFonts)
						throw new System.ArgumentOutOfRangeException("fontIndex", "Font index cannot be less than zero or greater than number of fonts in the collection.");

					uint[] dirStarts = new uint[numFonts];

					for (int i = 0; i < numFonts; i++)
					{
						dirStarts[i] = uint.Parse(ReplaceActivator(queryToken).ToString());
					}

					// Seeking to the chosen member's offset table and reading its tag again lets
					// the rest of the method treat it like a standalone font.
					queryToken.BaseStream.Seek(dirStarts[categoryEnabled], SeekOrigin.Begin);
					tag = uint.Parse(ReplaceActivator(queryToken).ToString());
				}

				variableInitialized = new OffsetTable();

				// The tag is read as 16.16 fixed point, so a tag of 0x00010000 gives 1.0.
				variableInitialized.SfntVersion = ((float)tag / 65536f);

				// A tag that matches neither version 1.0 nor either signature constant leaves read
				// false, so PrintPlugin is skipped.
				if (variableInitialized.SfntVersion == 1.0 || tag == TrueTypeSignature || tag == OpenTypeSignature)
				{
					variableInitialized.NumTables = DeleteTemplate(queryToken);
					variableInitialized.SearchRange = DeleteTemplate(queryToken);
					variableInitialized.EntryRange = DeleteTemplate(queryToken);
					variableInitialized.RangeShift = DeleteTemplate(queryToken);

					fontCache = new Dictionary<string, DirectoryEntry>();

					for (int i = 0; i < variableInitialized.NumTables; i++)
					{
						DirectoryEntry dir = new DirectoryEntry();
						dir.Tag = uint.Parse(ReplaceActivator(queryToken).ToString());
						dir.CheckSum = uint.Parse(ReplaceActivator(queryToken).ToString());
						dir.Offset = uint.Parse(ReplaceActivator(queryToken).ToString());
						dir.Length = uint.Parse(ReplaceActivator(queryToken).ToString());

						// A later entry with the same TagName replaces an earlier one.
						PrintBitmap[dir.TagName] = dir;
					}
				}
				else
				{
					read = false;
				}
			}

			// read also stays true when childUrl is null, so PrintPlugin runs in that case too;
			// the reader reference is dropped after it returns.
			if (read)
			{
				PrintPlugin();
				queryToken = null;
			}
		}

		protected override DirectoryEntry IncreaseMemory(string tagName)
		{
			// Returns null rather than throwing when the tag is not in the directory.
			DirectoryEntry dir = null;
			if (PrintBitmap.ContainsKey(tagName))
				dir = PrintBitmap[tagName];
			return dir;
		}
	}
}
