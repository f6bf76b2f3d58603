using Mivoza.Pdf.Graphics.Fonts.Otf;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Kerning table reader holding one sub-table per entry; its tag is fixed in the constructor.
	/// </summary>
	internal class OtfKernTable : OtfTable
	{
		internal OtfKernTable()
		{
			this.tag = 1801810542U;
		}

		internal OtfKernSubtable[] Subtables
		{
			get
			{
				return this.keywordsInstance;
			}
		}

		/// <summary>
		/// True when at least one sub-table has the flag exposed as JoinEditor; false when there
		/// are none.
		/// </summary>
		internal bool ReduceLine
		{
			get
			{
				for (int i = 0; i < this.keywordsInstance.Length; i++)
				{
					if (this.keywordsInstance[i].JoinEditor)
					{
						return true;
					}
				}
				return false;
			}
		}

		internal static OtfKernTable Parse(Stream lastVariable, uint valuesPosition, ushort variableCache)
		{
			long position = lastVariable.Position;
			OtfKernTable pageInfo = new OtfKernTable();
			if (valuesPosition > 0U)
			{
				pageInfo.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			pageInfo.activeOptions = OtfTable.DisposeBitmap(lastVariable, ref pageInfo.isValid);
			ushort num = OtfTable.DisposeBitmap(lastVariable, ref pageInfo.isValid);
			// The count comes from the stream, so a zero count gives an empty array and the getter
			// above returns false.
			pageInfo.keywordsInstance = new OtfKernSubtable[(int)num];
			for (int i = 0; i < (int)num; i++)
			{
				pageInfo.keywordsInstance[i] = OtfKernSubtable.ListWindow(lastVariable, 0U, variableCache);
			}
			return pageInfo;
		}

		private ushort activeOptions;

		private OtfKernSubtable[] keywordsInstance;
	}
}
