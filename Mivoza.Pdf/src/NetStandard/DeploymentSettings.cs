/*
 * Holds an ordered list of GroupLoader items and exposes LoadMenu, the sum of every item's
 * DetachBitmap value, which is 0.0 when the list is empty.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class DeploymentSettings : System.Collections.ObjectModel.Collection<GroupLoader>
    {
        internal DeploymentSettings()
        {
        }

        internal double LoadMenu
        {
            get
            {
                double result = 0.0;

                for (int i = 0; i < this.Count; i++)
                {
                    result = result + this[i].DetachBitmap;
                }

                return result;
            }
        }
    }
}
