using System;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using System.Collections.Generic;
using System.Linq;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Table reader whose tag is fixed in the constructor; it collects lookup indices per optional
	/// typographic feature and applies them to glyph ids or glyph arrays.
	/// </summary>
	internal class OtfGsubTable : OtfTable
	{
		internal OtfGsubTable()
		{
			this.tag = 1196643650U;
			// Every index list starts empty, so an apply method whose feature was not enabled
			// returns its input unchanged.
			this.messageList = new List<int>();
			this.reasonSet = new List<int>();
			this.reasonHandle = new List<int>();
			this.nextWindow = new List<int>();
			this.currentColor = new List<int>();
			this.uriHandle = new List<int>();
			this.handlerInstance = new List<int>();
			this.handlerLength = new List<int>();
		}

		internal ushort MajorVersion
		{
			get
			{
				return this.lastVariable;
			}
			set
			{
				this.lastVariable = value;
			}
		}

		internal ushort MinorVersion
		{
			get
			{
				return this.valuesPosition;
			}
			set
			{
				this.valuesPosition = value;
			}
		}

		internal ushort ScriptListOffset
		{
			get
			{
				return this.idCollection;
			}
			set
			{
				this.idCollection = value;
			}
		}

		internal ushort FeatureListOffset
		{
			get
			{
				return this.query;
			}
			set
			{
				this.query = value;
			}
		}

		internal ushort LookupListOffset
		{
			get
			{
				return this.messageMap;
			}
			set
			{
				this.messageMap = value;
			}
		}

		internal OtfScriptList ScriptList
		{
			get
			{
				return this.fontCount;
			}
			set
			{
				this.fontCount = value;
			}
		}

		internal OtfFeatureList FeatureList
		{
			get
			{
				return this.containerToken;
			}
			set
			{
				this.containerToken = value;
			}
		}

		internal OtfLookupList LookupList
		{
			get
			{
				return this.logInstance;
			}
			set
			{
				this.logInstance = value;
			}
		}

		/// <summary>
		/// Reads the table starting at the stream's current position; a nonzero length only sets
		/// the validity flag when the table would run past the stream end, and reading still
		/// continues.
		/// </summary>
		internal static OtfGsubTable Parse(Stream lastVariable, uint valuesPosition, PdfTrueTypeFontFeatures variableCache)
		{
			long position = lastVariable.Position;
			OtfGsubTable menuSite = new OtfGsubTable();
			if (valuesPosition > 0U)
			{
				menuSite.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			// These five fields are read in sequence, so their order must match the table layout;
			// the last three are offsets relative to the table start.
			menuSite.lastVariable = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.valuesPosition = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.idCollection = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.query = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			menuSite.messageMap = OtfTable.DisposeBitmap(lastVariable, ref menuSite.isValid);
			// Each sub-table is reached by seeking from the saved table start, so the order of
			// these reads does not depend on where the previous read stopped.
			long num = lastVariable.Seek(position + (long)((ulong)menuSite.idCollection), SeekOrigin.Begin);
			menuSite.fontCount = OtfScriptList.Read(lastVariable, 0U);
			long num2 = lastVariable.Seek(position + (long)((ulong)menuSite.query), SeekOrigin.Begin);
			menuSite.containerToken = OtfFeatureList.Parse(lastVariable, 0, variableCache);
			// Lookup lists are built only for features the caller enabled; the two remaining lists
			// are never filled here and stay empty.
			if (variableCache.EnableVerticalGlyphs)
			{
				menuSite.CollectLookups(menuSite.messageList, OtfFeatureTag.childFont);
			}
			if (variableCache.EnableSmallCapsForUppercase)
			{
				menuSite.CollectLookups(menuSite.reasonSet, OtfFeatureTag.windowMap);
			}
			if (variableCache.EnableSmallCapsForLowercase)
			{
				menuSite.CollectLookups(menuSite.reasonHandle, OtfFeatureTag.userDataAvailable);
			}
			if (variableCache.EnableOldStyleFigures)
			{
				menuSite.CollectLookups(menuSite.nextWindow, OtfFeatureTag.containerMap);
			}
			if (variableCache.EnableStandardLigatures)
			{
				menuSite.CollectLookups(menuSite.handlerInstance, OtfFeatureTag.sessionInstance);
			}
			// The lookup list is read last and receives this table, so it can rely on the fields
			// filled above.
			long num3 = lastVariable.Seek(position + (long)((ulong)menuSite.messageMap), SeekOrigin.Begin);
			menuSite.logInstance = OtfLookupList.Parse(lastVariable, 0, menuSite, null);
			return menuSite;
		}

		/// <summary>
		/// Appends every feature record whose tag equals the given one; existing entries in the
		/// target list are kept.
		/// </summary>
		internal void CollectFeatures(List<OtfFeatureRecord> lastVariable, OtfFeatureTag valuesPosition)
		{
			int i = 0;
			while (i < this.containerToken.Features.Count)
			{
				if (this.containerToken.Features[i].Tag == valuesPosition)
				{
					lastVariable.Add(this.containerToken.Features[i]);
				}
				i++;
			}
		}

		/// <summary>
		/// Gathers the lookup indices of all matching feature records, dropping duplicates through
		/// the set, then appends them in ascending order so lookups run in index order.
		/// </summary>
		internal void CollectLookups(List<int> lastVariable, OtfFeatureTag valuesPosition)
		{
			HashSet<int> hashSet = new HashSet<int>();
			int i = 0;
			while (i < this.containerToken.Features.Count)
			{
				if (this.containerToken.Features[i].Tag == valuesPosition)
				{
					int j = 0;
					while (j < this.containerToken.Features[i].Feature.LookupListIndices.Length)
					{
						bool flag = hashSet.Add((int)this.containerToken.Features[i].Feature.LookupListIndices[j]);
						j++;
					}
				}
				i++;
			}
			lastVariable.AddRange(hashSet);
			lastVariable.Sort();
		}

		/// <summary>
		/// Passes a glyph id through each collected lookup in list order; each lookup receives the
		/// previous result. Indices that are negative or beyond the lookup array are skipped.
		/// </summary>
		internal int SubstituteVertical(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.messageList.Count)
			{
				int num2 = this.messageList[i];
				if (num2 >= 0)
				{
					if (num2 < this.logInstance.Lookups.Length)
					{
						num = (this.logInstance.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		internal int SubstituteSmallCapsForUppercase(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.reasonSet.Count)
			{
				int num2 = this.reasonSet[i];
				if (num2 >= 0)
				{
					if (num2 < this.logInstance.Lookups.Length)
					{
						num = (this.logInstance.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		internal int SubstituteSmallCapsForLowercase(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.reasonHandle.Count)
			{
				int num2 = this.reasonHandle[i];
				if (num2 >= 0)
				{
					if (num2 < this.logInstance.Lookups.Length)
					{
						num = (this.logInstance.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		internal int SubstituteOldStyleFigure(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.nextWindow.Count)
			{
				int num2 = this.nextWindow[i];
				if (num2 >= 0)
				{
					if (num2 < this.logInstance.Lookups.Length)
					{
						num = (this.logInstance.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
					}
				}
				i++;
			}
			return num;
		}

		internal int ShowConnection(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.currentColor.Count)
			{
				int num2 = this.currentColor[i];
				if (num2 >= 0 && num2 < this.logInstance.Lookups.Length)
				{
					num = (this.logInstance.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
				}
				i++;
			}
			return num;
		}

		internal int PrintVector(int lastVariable)
		{
			int num = lastVariable;
			int i = 0;
			while (i < this.uriHandle.Count)
			{
				int num2 = this.uriHandle[i];
				if (num2 >= 0 && num2 < this.logInstance.Lookups.Length)
				{
					num = (this.logInstance.Lookups[num2] as OtfSubstitutionLookup).SubstituteGlyph(num);
				}
				i++;
			}
			return num;
		}

		/// <summary>
		/// Same chaining as the single-glyph methods, but each lookup may return a different array,
		/// so the returned array, not the argument, holds the result.
		/// </summary>
		internal ushort[] SubstituteLigatures(ushort[] lastVariable)
		{
			ushort[] array = lastVariable;
			int i = 0;
			while (i < this.handlerInstance.Count)
			{
				int num = this.handlerInstance[i];
				if (num >= 0)
				{
					if (num < this.logInstance.Lookups.Length)
					{
						array = (this.logInstance.Lookups[num] as OtfSubstitutionLookup).BatchBuildOptions(array);
					}
				}
				i++;
			}
			return array;
		}

		internal ushort[] FormatContext(ushort[] lastVariable)
		{
			ushort[] array = lastVariable;
			int i = 0;
			while (i < this.handlerLength.Count)
			{
				int num = this.handlerLength[i];
				if (num >= 0)
				{
					if (num < this.logInstance.Lookups.Length)
					{
						array = (this.logInstance.Lookups[num] as OtfSubstitutionLookup).BatchBuildOptions(array);
					}
				}
				i++;
			}
			return array;
		}

		private ushort lastVariable;

		private ushort valuesPosition;

		private ushort idCollection;

		private ushort query;

		private ushort messageMap;

		private OtfScriptList fontCount;

		private OtfFeatureList containerToken;

		private OtfLookupList logInstance;

		private List<int> messageList;

		private List<int> reasonSet;

		private List<int> reasonHandle;

		private List<int> nextWindow;

		private List<int> currentColor;

		private List<int> uriHandle;

		private List<int> handlerInstance;

		private List<int> handlerLength;
	}
}
