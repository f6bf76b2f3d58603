/*
 * Parses an OpenType GSUB header and uses it to substitute glyphs for the features that a
 * PdfTrueTypeFontFeatures object turns on. Parse reads the version and the three list offsets,
 * then seeks from the table start to the script list and the feature list. For each enabled flag
 * it collects the lookup indices of features with the matching tag, and it reads the lookup list
 * last. Each substitute method then runs a glyph, or an array of glyphs, through its collected
 * lookups in list order, each lookup's output feeding the next. All of them need Parse to have set
 * lookupList first.
 */
using System;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using System.Collections.Generic;
using System.Linq;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfGsubTable : OtfTable
	{
		/// <summary>
		/// Every lookup-index list starts empty, so a feature that is off or absent makes its
		/// substitute method return its input unchanged.
		/// </summary>
		internal OtfGsubTable()
		{
			this.tag = 1196643650U;
			this.verticalLookups = new List<int>();
			this.smallCapsForUppercaseLookups = new List<int>();
			this.smallCapsForLowercaseLookups = new List<int>();
			this.oldStyleFigureLookups = new List<int>();
			this.currentColor = new List<int>();
			this.uriHandle = new List<int>();
			this.ligatureLookups = new List<int>();
			this.handlerLength = new List<int>();
		}

		internal ushort MajorVersion
		{
			get
			{
				return this.majorVersion;
			}
			set
			{
				this.majorVersion = value;
			}
		}

		internal ushort MinorVersion
		{
			get
			{
				return this.minorVersion;
			}
			set
			{
				this.minorVersion = value;
			}
		}

		internal ushort ScriptListOffset
		{
			get
			{
				return this.scriptListOffset;
			}
			set
			{
				this.scriptListOffset = value;
			}
		}

		internal ushort FeatureListOffset
		{
			get
			{
				return this.featureListOffset;
			}
			set
			{
				this.featureListOffset = value;
			}
		}

		internal ushort LookupListOffset
		{
			get
			{
				return this.lookupListOffset;
			}
			set
			{
				this.lookupListOffset = value;
			}
		}

		internal OtfScriptList ScriptList
		{
			get
			{
				return this.scriptList;
			}
			set
			{
				this.scriptList = value;
			}
		}

		internal OtfFeatureList FeatureList
		{
			get
			{
				return this.featureList;
			}
			set
			{
				this.featureList = value;
			}
		}

		internal OtfLookupList LookupList
		{
			get
			{
				return this.lookupList;
			}
			set
			{
				this.lookupList = value;
			}
		}

		/// <summary>
		/// The three offsets are relative to the position captured before the header is read. The
		/// bounds check runs only when valuesPosition is positive.
		/// </summary>
		internal static OtfGsubTable Parse(Stream lastVariable, uint valuesPosition, PdfTrueTypeFontFeatures variableCache)
		{
			long position = lastVariable.Position;
			OtfGsubTable menuSite = new OtfGsubTable();
			if (valuesPosition > 0U)
			{
				menuSite.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			menuSite.majorVersion = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.minorVersion = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.scriptListOffset = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.featureListOffset = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.lookupListOffset = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			// Each list is read after its own seek, so the order of these reads does not depend on
			// where the lists lie in the stream.
			long num = lastVariable.Seek(position + (long)((ulong)menuSite.scriptListOffset), SeekOrigin.Begin);
			menuSite.scriptList = OtfScriptList.Read(lastVariable, 0U);
			long num2 = lastVariable.Seek(position + (long)((ulong)menuSite.featureListOffset), SeekOrigin.Begin);
			menuSite.featureList = OtfFeatureList.Parse(lastVariable, 0, variableCache);
			// Lookups can be collected only after the feature list is read; the lookup list is
			// read after that, with this table passed in.
			if (variableCache.EnableVerticalGlyphs)
			{
				menuSite.CollectLookups(menuSite.verticalLookups, OtfFeatureTag.childFont);
			}
			if (variableCache.EnableSmallCapsForUppercase)
			{
				menuSite.CollectLookups(menuSite.smallCapsForUppercaseLookups, OtfFeatureTag.windowMap);
			}
			if (variableCache.EnableSmallCapsForLowercase)
			{
				menuSite.CollectLookups(menuSite.smallCapsForLowercaseLookups, OtfFeatureTag.userDataAvailable);
			}
			if (variableCache.EnableOldStyleFigures)
			{
				menuSite.CollectLookups(menuSite.oldStyleFigureLookups, OtfFeatureTag.containerMap);
			}
			if (variableCache.EnableStandardLigatures)
			{
				menuSite.CollectLookups(menuSite.ligatureLookups, OtfFeatureTag.sessionInstance);
			}
			long num3 = lastVariable.Seek(position + (long)((ulong)menuSite.lookupListOffset), SeekOrigin.Begin);
			menuSite.lookupList = OtfLookupList.Parse(lastVariable, 0, menuSite, null);
			return menuSite;
		}

		/// <summary>
		/// Appends every feature record with the given tag, in feature-list order, duplicates
		/// included.
		/// </summary>
		internal void CollectFeatures(List<OtfFeatureRecord> lastVariable, OtfFeatureTag valuesPosition)
		{
			int i = 0;
			while (i < this.featureList.Features.Count)
			{
				if (this.featureList.Features[i].Tag == valuesPosition)
				{
					lastVariable.Add(this.featureList.Features[i]);
				}
				i++;
			}
		}

		/// <summary>
		/// Gathers the lookup indices of all features with this tag, drops duplicates through the
		/// set and sorts them, so features [5, 2] and [2, 9] give 2, 5, 9. The result is appended,
		/// and any earlier contents of the list are kept.
		/// </summary>
		internal void CollectLookups(List<int> lastVariable, OtfFeatureTag valuesPosition)
		{
			HashSet<int> hashSet = new HashSet<int>();
			int i = 0;
			while (i < this.featureList.Features.Count)
			{
				if (this.featureList.Features[i].Tag == valuesPosition)
				{
					int j = 0;
					while (j < this.featureList.Features[i].Feature.LookupListIndices.Length)
					{
						bool flag = hashSet.Add((int)this.featureList.Features[i].Feature.LookupListIndices[j]);
						j++;
					}
				}
				i++;
			}
			lastVariable.AddRange(hashSet);
			lastVariable.Sort();
		}

		/// <summary>
		/// Applies each vertical lookup in turn, feeding each result into the next, and skips any
		/// index outside the lookup list. A glyph 12 that one lookup maps to 40, and the next maps
		/// 40 to 41, returns 41.
		/// </summary>
		internal int SubstituteVertical(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.verticalLookups.Count)
			{
				int num2 = this.verticalLookups[i];
				if (num2 >= 0)
				{
					if (num2 < this.lookupList.Lookups.Length)
					{
						num = (this.lookupList.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		/// <summary>
		/// Same chaining as SubstituteVertical, over the lookups collected for the uppercase
		/// small-caps flag.
		/// </summary>
		internal int SubstituteSmallCapsForUppercase(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.smallCapsForUppercaseLookups.Count)
			{
				int num2 = this.smallCapsForUppercaseLookups[i];
				if (num2 >= 0)
				{
					if (num2 < this.lookupList.Lookups.Length)
					{
						num = (this.lookupList.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		/// <summary>
		/// Same chaining, over the lookups collected for the lowercase small-caps flag.
		/// </summary>
		internal int SubstituteSmallCapsForLowercase(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.smallCapsForLowercaseLookups.Count)
			{
				int num2 = this.smallCapsForLowercaseLookups[i];
				if (num2 >= 0)
				{
					if (num2 < this.lookupList.Lookups.Length)
					{
						num = (this.lookupList.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		/// <summary>
		/// Same chaining, over the lookups collected for the old-style figures flag.
		/// </summary>
		internal int SubstituteOldStyleFigure(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.oldStyleFigureLookups.Count)
			{
				int num2 = this.oldStyleFigureLookups[i];
				if (num2 >= 0)
				{
					if (num2 < this.lookupList.Lookups.Length)
					{
						num = (this.lookupList.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		/// <summary>
		/// Same chaining over currentColor, with both bounds tested in one condition.
		/// </summary>
		internal int ShowConnection(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.currentColor.Count)
			{
				int num2 = this.currentColor[i];
				if (num2 >= 0 && num2 < this.lookupList.Lookups.Length)
				{
					num = (this.lookupList.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
				}
				i++;
			}
			return num;
		}

		/// <summary>
		/// Same chaining over uriHandle, with both bounds tested in one condition.
		/// </summary>
		internal int PrintVector(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.uriHandle.Count)
			{
				int num2 = this.uriHandle[i];
				if (num2 >= 0 && num2 < this.lookupList.Lookups.Length)
				{
					num = (this.lookupList.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
				}
				i++;
			}
			return num;
		}

		/// <summary>
		/// Passes the whole glyph array through each ligature lookup in order with
		/// BatchBuildOptions; the array returned by one lookup is what the next receives.
		/// </summary>
		internal ushort[] SubstituteLigatures(ushort[] lastVariable)
		{
			ushort[] array = lastVariable;
			int i = 0;
			while (i < this.ligatureLookups.Count)
			{
				int num = this.ligatureLookups[i];
				if (num >= 0)
				{
					if (num < this.lookupList.Lookups.Length)
					{
						array = (this.lookupList.Lookups[num] as OtfSubstitutionLookup).BatchBuildOptions(array);
					}
				}
				i++;
			}
			return array;
		}

		/// <summary>
		/// Same array chaining as SubstituteLigatures, over handlerLength.
		/// </summary>
		internal ushort[] FormatContext(ushort[] lastVariable)
		{
			ushort[] array = lastVariable;
			int i = 0;
			while (i < this.handlerLength.Count)
			{
				int num = this.handlerLength[i];
				if (num >= 0)
				{
					if (num < this.lookupList.Lookups.Length)
					{
						array = (this.lookupList.Lookups[num] as OtfSubstitutionLookup).BatchBuildOptions(array);
					}
				}
				i++;
			}
			return array;
		}

		private ushort majorVersion;

		private ushort minorVersion;

		/// <summary>
		/// Offsets are counted from the table start captured in Parse.
		/// </summary>
		private ushort scriptListOffset;

		private ushort featureListOffset;

		private ushort lookupListOffset;

		private OtfScriptList scriptList;

		private OtfFeatureList featureList;

		private OtfLookupList lookupList;

		/// <summary>
		/// Lookup indices filled by CollectLookups in Parse, sorted ascending and free of
		/// duplicates.
		/// </summary>
		private List<int> verticalLookups;

		private List<int> smallCapsForUppercaseLookups;

		private List<int> smallCapsForLowercaseLookups;

		private List<int> oldStyleFigureLookups;

		private List<int> currentColor;

		private List<int> uriHandle;

		private List<int> ligatureLookups;

		private List<int> handlerLength;
	}
}
