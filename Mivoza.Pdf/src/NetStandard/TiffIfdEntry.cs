namespace Mivoza.Pdf.NetStandard;

internal class TiffIfdEntry
{
	private TiffTagNumber directoryConverter;

	private TiffFieldType memoryInvoker;

	private uint unsignedValue;

	private double doubleValue;

	private int integerValue;

	internal TiffTagNumber UpdateAspect
	{
		get
		{
			return directoryConverter;
		}
		set
		{
			directoryConverter = value;
		}
	}

	internal TiffFieldType CopyStream
	{
		get
		{
			return memoryInvoker;
		}
		set
		{
			memoryInvoker = value;
		}
	}

	internal uint CopyAction
	{
		get
		{
			return unsignedValue;
		}
		set
		{
			unsignedValue = value;
		}
	}

	internal double SplitControl
	{
		get
		{
			return doubleValue;
		}
		set
		{
			doubleValue = value;
		}
	}

	internal int QuoteResource
	{
		get
		{
			return integerValue;
		}
		set
		{
			integerValue = value;
		}
	}

	internal TiffIfdEntry()
	{
	}
}
