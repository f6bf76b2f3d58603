namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Values start at 2, so default(PartitionEventArgs) matches no member.
	/// </summary>
	internal enum PartitionEventArgs
	{
		categoryInstance = 2,
		fontEnabled = 3,
		userDataCollection = 4,
		rootId = 5
	}
}
