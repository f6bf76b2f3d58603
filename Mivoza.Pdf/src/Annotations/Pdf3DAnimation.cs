/*
 * Wraps a 3D animation-style dictionary and exposes its subtype, play count and time multiplier as
 * typed properties that read and write the dictionary directly. The public constructor builds a
 * fresh dictionary with a type entry, a None subtype and a multiplier of 1.0.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DAnimation
	{
		private PdfCosDictionary dictionary;
		internal PdfCosDictionary UpdateRegistry
		{
			get
			{
				return this.dictionary;
			}
			set
			{
				this.dictionary = value;
			}
		}
		public Pdf3DAnimationStyle Style
		{
			get
			{
				Pdf3DAnimationStyle result = Pdf3DAnimationStyle.None;
				// Any subtype other than /Linear or /Oscillating reads as None.
				string subtype = this.dictionary.SelectSolution("/Subtype", "/None");
				if (subtype != null)
				{
					if (subtype == "/None")
					{
						result = Pdf3DAnimationStyle.None;
						return result;
					}
					if (subtype == "/Linear")
					{
						result = Pdf3DAnimationStyle.Linear;
						return result;
					}
					if (subtype == "/Oscillating")
					{
						result = Pdf3DAnimationStyle.Oscillating;
					}
				}
				return result;
			}
			set
			{
				// Writes the enum name with a leading slash, so Linear becomes /Linear, which the
				// getter maps back.
				this.dictionary[PdfNames.Subtype] = new PdfCosName("/" + value.ToString());
			}
		}
		public int PlayCount
		{
			get
			{
				return this.dictionary.InsertDrive("/PC", 0);
			}
			set
			{
				this.dictionary[PdfNames.PC] = new PdfCosNumber((double)value);
			}
		}
		public double TimeMultiplier
		{
			get
			{
				return this.dictionary.DeployNode("/TM", 1.0);
			}
			set
			{
				// Zero or negative multipliers are replaced by 1.0, so setting -2.0 stores 1.0.
				if (value <= 0.0)
				{
					value = 1.0;
				}
				this.dictionary[PdfNames.TM] = new PdfCosNumber(value);
			}
		}
		public Pdf3DAnimation()
		{
			this.dictionary = new PdfCosDictionaryContainer();
			this.dictionary[PdfNames.Type] = PdfNames._3DAnimationStyle;
			this.dictionary[PdfNames.Subtype] = PdfNames.None;
			this.dictionary[PdfNames.TM] = new PdfCosNumber(1.0);
		}
		internal Pdf3DAnimation(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}
	}
}
