/*
 * Passes ChangeBookmark and UnregisterCommand to the inherited activeTimer with both arguments
 * unchanged, and takes all its other behaviour from DiskManager.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class ComponentDictionary : DiskManager
	{
		protected internal ComponentDictionary(PartitionService lastVariable, BitmapProvider valuesPosition)
			: base(lastVariable, valuesPosition)
		{
		}

		/// <summary>
		/// Static factory that takes the constructor's parameters and returns the new instance
		/// typed as PartitionService.
		/// </summary>
		internal static PartitionService SelectCommand(PartitionService lastVariable, BitmapProvider valuesPosition)
		{
			return new ComponentDictionary(lastVariable, valuesPosition);
		}

		internal override DirectorySet ChangeBookmark(DirectorySet lastVariable, int valuesPosition)
		{
			return activeTimer.ChangeBookmark(lastVariable, valuesPosition);
		}

		internal override DirectorySet UnregisterCommand(DirectorySet lastVariable, int valuesPosition)
		{
			return activeTimer.UnregisterCommand(lastVariable, valuesPosition);
		}
	}
}
