namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Integer codes with gaps; the member order follows the values except for the last entry.
	/// </summary>
	internal enum TiffTagCode
	{
		/// <summary>
		/// Values start at 0xfe, so default(TiffTagCode) matches no member.
		/// </summary>
		categoryInstance = 0xfe,
		fontEnabled = 0xff,
		ImageWidth = 0x100,
		ImageLength = 0x101,
		BitsPerSample = 0x102,
		Compression = 0x103,
		PhotometricInterpretation = 0x106,
		optionsLength = 0x107,
		outputDisposed = 0x108,
		syncObjectToken = 0x109,
		FillOrder = 0x10a,
		DocumentName = 0x10d,
		ImageDescription = 0x10e,
		cancelCache = 0x10f,
		Model = 0x110,
		StripOffsets = 0x111,
		Orientation = 0x112,
		/// <summary>
		/// 0x113 and 0x114 are skipped.
		/// </summary>
		SamplesPerPixel = 0x115,
		RowsPerStrip = 0x116,
		StripByteCounts = 0x117,
		MinSampleValue = 0x118,
		colorSet = 0x119,
		XResolution = 0x11a,
		YResolution = 0x11b,
		PlanarConfiguration = 0x11c,
		PageName = 0x11d,
		XPosition = 0x11e,
		YPosition = 0x11f,
		handlerLength = 0x120,
		FreeByteCounts = 0x121,
		GrayResponseUnit = 0x122,
		GrayResponseCurve = 0x123,
		T4Options = 0x124,
		T6Options = 0x125,
		ResolutionUnit = 0x128,
		PageNumber = 0x129,
		TransferFunction = 0x12d,
		Software = 0x131,
		DateTime = 0x132,
		Artist = 0x13b,
		HostComputer = 0x13c,
		Predictor = 0x13d,
		WhitePoint = 0x13e,
		PrimaryChromaticities = 0x13f,
		ColorMap = 0x140,
		messageHeader = 0x141,
		TileWidth = 0x142,
		TileLength = 0x143,
		TileOffsets = 0x144,
		TileByteCounts = 0x145,
		idLength = 0x14c,
		InkNames = 0x14d,
		NumberOfInks = 0x14e,
		DotRange = 0x150,
		TargetPrinter = 0x151,
		ExtraSamples = 0x152,
		SampleFormat = 0x153,
		SMinSampleValue = 0x154,
		generator = 0x155,
		wrapper = 0x156,
		/// <summary>
		/// The codes jump from 0x156 to 0x200 here.
		/// </summary>
		JpegProc = 0x200,
		JpegInterchangeFormat = 0x201,
		JpegInterchangeFormatLength = 0x202,
		JpegRestartInterval = 0x203,
		JpegLosslessPredictors = 0x205,
		JpegPointTransforms = 0x206,
		JpegQTables = 0x207,
		JpegDCTables = 0x208,
		JpegACTables = 0x209,
		filterInitialized = 0x211,
		YCbCrSubSampling = 0x212,
		YCbCrPositioning = 0x213,
		ReferenceBlackWhite = 0x214,
		/// <summary>
		/// Far above the rest, so range checks must not assume 0x214 is the largest value.
		/// </summary>
		Copyright = 0x8298
	}
}
