/*
 * Two subclasses of DiskOptions that forward calls to the inherited idCollection. MethodInfo first
 * passes each integer argument through lastFont.ExitDisk and hands idCollection the result.
 * DriveSet forwards ShowSolution and DisablePane unchanged and leaves every other member to
 * DiskOptions. Each class is built through its static CheckBookmark, which returns the new object
 * typed as WindowHelper.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class MethodInfo : DiskOptions
    {
        protected internal MethodInfo(WindowHelper idLength, PageToken parentGenerator) : base(idLength, parentGenerator) { }

        /// <summary>
        /// This factory has the same shape as DriveSet.CheckBookmark, and both arguments go
        /// straight to the base constructor.
        /// </summary>
        internal static WindowHelper CheckBookmark(WindowHelper idLength, PageToken parentGenerator) {
            return new MethodInfo(idLength, parentGenerator);
        }

        /// <summary>
        /// Only the integer is mapped through ExitDisk; the DriveManager argument is passed on as
        /// it is.
        /// </summary>
        internal override DriveManager ShowSolution(DriveManager idLength, int parentGenerator) {
            return idCollection.ShowSolution(idLength, lastFont.ExitDisk(parentGenerator));
        }

        internal override DriveManager DisablePane(DriveManager idLength, int parentGenerator) {
            return idCollection.DisablePane(idLength, lastFont.ExitDisk(parentGenerator));
        }

        /// <summary>
        /// The single-argument overrides below all follow this pattern: map the value with
        /// ExitDisk, then return whatever idCollection gives for the mapped value.
        /// </summary>
        internal override int SortFile(int idLength) {
            return idCollection.SortFile(lastFont.ExitDisk(idLength));
        }

        internal override int SplitToolbar(int idLength) {
            return idCollection.SplitToolbar(lastFont.ExitDisk(idLength));
        }

        internal override int ClearTemplate(int idLength) {
            return idCollection.ClearTemplate(lastFont.ExitDisk(idLength));
        }

        internal override int ReplaceTemplate(int idLength) {
            return idCollection.ReplaceTemplate(lastFont.ExitDisk(idLength));
        }

        internal override int DetachDeployment(int idLength) {
            return idCollection.DetachDeployment(lastFont.ExitDisk(idLength));
        }

        internal override int BatchBuildTreeNode(int idLength) {
            return idCollection.BatchBuildTreeNode(lastFont.ExitDisk(idLength));
        }

        internal override int OrderBuilder(int idLength) {
            return idCollection.OrderBuilder(lastFont.ExitDisk(idLength));
        }

        internal override int CleanEditor(int idLength) {
            return idCollection.CleanEditor(lastFont.ExitDisk(idLength));
        }

        /// <summary>
        /// In the two-argument integer forms, the first value is passed through untouched and only
        /// the second is mapped.
        /// </summary>
        internal override int JoinControl(int idLength, int parentGenerator) {
            return idCollection.JoinControl(idLength, lastFont.ExitDisk(parentGenerator));
        }

        internal override int EditContext(int idLength, int parentGenerator) {
            return idCollection.EditContext(idLength, lastFont.ExitDisk(parentGenerator));
        }
    }

    internal class DriveSet : DiskOptions
    {
        protected internal DriveSet(WindowHelper idLength, PageToken parentGenerator) : base(idLength, parentGenerator) { }

        internal static WindowHelper CheckBookmark(WindowHelper idLength, PageToken parentGenerator) {
            return new DriveSet(idLength, parentGenerator);
        }

        /// <summary>
        /// Unlike MethodInfo, there is no ExitDisk step here, so parentGenerator reaches
        /// idCollection exactly as given.
        /// </summary>
        internal override DriveManager ShowSolution(DriveManager idLength, int parentGenerator) {
            return idCollection.ShowSolution(idLength, parentGenerator);
        }

        internal override DriveManager DisablePane(DriveManager idLength, int parentGenerator) {
            return idCollection.DisablePane(idLength, parentGenerator);
        }
    }
}
