/*
 * Wraps a PDF COS dictionary that holds an extension's level and base version, and keeps the
 * developer ID in a separate name object that is not written into that dictionary. The public
 * constructor chains to the internal one with a fresh dictionary and then writes the defaults. The
 * three-argument constructor chains to it and overwrites those defaults. Level and PdfVersion read
 * and write the dictionary directly, so replacing it through BuildBuilder redirects all later
 * reads and writes.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
	/// <summary>
	/// Represents the PdfVersionExtension.
	/// </summary>
	public class PdfVersionExtension
	{
		/// <summary>
		/// Backing dictionary for the ExtensionLevel and BaseVersion entries.
		/// </summary>
		private PdfCosDictionary lastVariable;
		/// <summary>
		/// Holds the developer ID, which starts as "/ADBE" whichever constructor runs.
		/// </summary>
		private PdfCosName valuesPosition;

		/// <summary>
		/// Initializes a new instance of the PdfVersionExtension class.
		/// </summary>
		public PdfVersionExtension()
			: this(new PdfCosDictionary())
		{
			// These run after the internal constructor, so a new instance writes ExtensionLevel 3
			// and BaseVersion "/1.7" into its fresh dictionary.
			Level = 3;
			PdfVersion = PdfVersion.Version17;
		}

		/// <summary>
		/// Initializes a new instance of the PdfVersionExtension class.
		/// </summary>
		public PdfVersionExtension(string extensionDeveloperID, int level, PdfVersion version)
			: this()
		{
			// The chained parameterless constructor has already written level 3 and version 1.7,
			// and these assignments replace them.
			ExtensionDeveloperID = extensionDeveloperID;
			Level = level;
			PdfVersion = version;
		}

		/// <summary>
		/// Initializes a new instance of the PdfVersionExtension class.
		/// </summary>
		internal PdfVersionExtension(PdfCosDictionary lastVariable)
		{
			this.lastVariable = lastVariable;
			// The developer ID is not taken from the supplied dictionary.
			valuesPosition = new PdfCosName("/ADBE");
		}

		/// <summary>
		/// Gets or sets the BuildBuilder.
		/// </summary>
		internal PdfCosDictionary BuildBuilder
		{
			get
			{
				return lastVariable;
			}
			set
			{
				lastVariable = value;
			}
		}

		/// <summary>
		/// Gets or sets the ExtensionDeveloperID.
		/// </summary>
		public string ExtensionDeveloperID
		{
			get
			{
				return valuesPosition.Value;
			}
			set
			{
				valuesPosition.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the Level.
		/// </summary>
		public int Level
		{
			get
			{
				// Passes 0 as the fallback for a missing "/ExtensionLevel" entry.
				return (int)lastVariable.InsertDrive("/ExtensionLevel", 0);
			}
			set
			{
				// A negative level is stored as 0; for example, -2 is written as 0.
				if (value < 0)
				{
					value = 0;
				}

				lastVariable[PdfNames.ExtensionLevel] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the PdfVersion.
		/// </summary>
		public PdfVersion PdfVersion
		{
			get
			{
				// Unknown is returned when the entry is missing or matches no listed version.
				PdfVersion result = PdfVersion.Unknown;

				string str;
				str = lastVariable.SelectSolution("/BaseVersion", "");

				if (str != null)
				{
					// Only four-character names are considered. The last character picks a case
					// and a full comparison confirms it: "/1.7" maps to Version17, while "/2.0"
					// reaches case '0' but fails the comparison and stays Unknown.
					switch(str.Length)
					{
						case 4:
						{
							switch (str[3])
							{
								case '0':
								{
									if (str == "/1.0")
									{
										result = PdfVersion.Version10;
									}

									break;
								}

								case '1':
								{
									if (str == "/1.1")
									{
										result = PdfVersion.Version11;
									}

									break;
								}

								case '2':
								{
									if (str == "/1.2")
									{
										result = PdfVersion.Version12;
									}

									break;
								}

								case '3':
								{
									if (str == "/1.3")
									{
										result = PdfVersion.Version13;
									}

									break;
								}

								case '4':
								{
									if (str == "/1.4")
									{
										result = PdfVersion.Version14;
									}

									break;
								}

								case '5':
								{
									if (str == "/1.5")
									{
										result = PdfVersion.Version15;
									}

									break;
								}

								case '6':
								{
									if (str == "/1.6")
									{
										result = PdfVersion.Version16;
									}

									break;
								}

								case '7':
								{
									if (str == "/1.7")
									{
										result = PdfVersion.Version17;
									}

									break;
								}
							}

							break;
						}
					}
				}

				return result;
			}
			set
			{
				// Rejecting Unknown means the getter's Unknown result can never be stored.
				if (value == PdfVersion.Unknown)
				{
					throw new ArgumentOutOfRangeException("PdfVersion", "PdfVersion cannot be set to unknown.");
				}

				// This value is kept for any enum value that the switch below does not list.
				string version = "/1.4";

				switch(value)
				{
					case PdfVersion.Version10:
					{
						version = "/1.0";
						break;
					}
					
					case PdfVersion.Version11:
					{
						version = "/1.1";
						break;
					}

					case PdfVersion.Version12:
					{
						version = "/1.2";
						break;
					}

					case PdfVersion.Version13:
					{
						version = "/1.3";
						break;
					}

					case PdfVersion.Version14:
					{
						version = "/1.4";
						break;
					}

					case PdfVersion.Version15:
					{
						version = "/1.5";
						break;
					}

					case PdfVersion.Version16:
					{
						version = "/1.6";
						break;
					}

					case PdfVersion.Version17:
					{
						version = "/1.7";
						break;
					}
				}

				// The version is stored as a name, the form the getter parses back.
				lastVariable[PdfNames.BaseVersion] = new PdfCosName(version);
			}
		}
	}
}
