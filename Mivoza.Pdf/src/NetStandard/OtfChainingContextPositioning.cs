using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// GPOS chaining context positioning subtable (lookup type 8); OtfChainingContextPositioningFormat2 reads format 2
	/// and OtfChainingContextPositioningFormat3 format 3.
	/// </summary>
	internal class OtfChainingContextPositioning : OtfPositioningSubtable
	{
		protected ushort filterInitialized;
		private OtfVariationInstance timerInstance;

		public OtfChainingContextPositioning() { }

		internal ushort ReduceDialog {
			get {
				return filterInitialized;
			}
			set {
				filterInitialized = value;
			}
		}

		internal OtfVariationInstance OrderConfig {
			get {
				return timerInstance;
			}
			set {
				timerInstance = value;
			}
		}

		/// <summary>
		/// Reads the subtable at the stream's current position; null for a format without a reader.
		/// </summary>
		internal static OtfChainingContextPositioning Read(Stream lastVariable, OtfVariationInstance valuesPosition) {
			OtfChainingContextPositioning table = null;
			bool isValid = true;
			ushort format = OtfTable.DisposeBitmap(lastVariable, ref isValid);
			if(isValid) {
				lastVariable.Seek(-2, SeekOrigin.Current);
				switch(format) {
					case 0x2:
					table = OtfChainingContextPositioningFormat2.CloneClient(lastVariable);
					break;
					case 0x3:
					table = OtfChainingContextPositioningFormat3.EnableOutline(lastVariable);
					break;
				}
			}
			if(table != null) {
				table.timerInstance = valuesPosition;
			}
			return table;
		}

		public virtual string RemoveTextFile() {
			return "Chaining context lookup";
		}
	}
}
