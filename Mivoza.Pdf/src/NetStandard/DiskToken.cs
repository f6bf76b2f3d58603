/*
 * Forwards each overridden DiskManager call to the inherited activeTimer, but first passes one int
 * argument through syncObjectSet.ShowServer. As a result, activeTimer receives the mapped value
 * rather than the one the caller gave. The methods with a single int map that argument. The
 * methods with two arguments map only the second one and leave the first as given. Each return
 * value comes straight from activeTimer.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class DiskToken : DiskManager
	{
		protected internal DiskToken(PartitionService lastVariable, BitmapProvider valuesPosition)
			: base(lastVariable, valuesPosition)
		{
		}

		/// <summary>
		/// Static factory that takes the constructor's parameters and returns the new instance
		/// typed as PartitionService.
		/// </summary>
		internal static PartitionService SelectCommand(PartitionService lastVariable, BitmapProvider valuesPosition)
		{
			return new DiskToken(lastVariable, valuesPosition);
		}

		/// <summary>
		/// The DirectorySet goes through as is, and only the int position is remapped before
		/// activeTimer.ChangeBookmark runs.
		/// </summary>
		internal override DirectorySet ChangeBookmark(DirectorySet lastVariable, int valuesPosition)
		{
			return activeTimer.ChangeBookmark(lastVariable, syncObjectSet.ShowServer(valuesPosition));
		}

		internal override DirectorySet UnregisterCommand(DirectorySet lastVariable, int valuesPosition)
		{
			return activeTimer.UnregisterCommand(lastVariable, syncObjectSet.ShowServer(valuesPosition));
		}

		internal override int OpenTreeNode(int lastVariable)
		{
			return activeTimer.OpenTreeNode(syncObjectSet.ShowServer(lastVariable));
		}

		internal override int ClosePlugin(int lastVariable)
		{
			return activeTimer.ClosePlugin(syncObjectSet.ShowServer(lastVariable));
		}

		internal override int PublishActivity(int lastVariable)
		{
			return activeTimer.PublishActivity(syncObjectSet.ShowServer(lastVariable));
		}

		internal override int IncreasePane(int lastVariable)
		{
			return activeTimer.IncreasePane(syncObjectSet.ShowServer(lastVariable));
		}

		internal override int FreeSelection(int lastVariable)
		{
			return activeTimer.FreeSelection(syncObjectSet.ShowServer(lastVariable));
		}

		internal override int TestActivity(int lastVariable)
		{
			return activeTimer.TestActivity(syncObjectSet.ShowServer(lastVariable));
		}

		internal override int CloneBitmap(int lastVariable)
		{
			return activeTimer.CloneBitmap(syncObjectSet.ShowServer(lastVariable));
		}

		internal override int LoadView(int lastVariable)
		{
			return activeTimer.LoadView(syncObjectSet.ShowServer(lastVariable));
		}

		/// <summary>
		/// Only valuesPosition is mapped, so lastVariable reaches activeTimer.IncreaseServer
		/// unchanged, and HideComponent below does the same.
		/// </summary>
		internal override int IncreaseServer(int lastVariable, int valuesPosition)
		{
			return activeTimer.IncreaseServer(lastVariable, syncObjectSet.ShowServer(valuesPosition));
		}

		internal override int HideComponent(int lastVariable, int valuesPosition)
		{
			return activeTimer.HideComponent(lastVariable, syncObjectSet.ShowServer(valuesPosition));
		}
	}
}
