/*
 * Holds a long, an int and a char that are fixed at construction and exposed read-only through
 * RebuildPath, DisconnectBuilder and CopyBuilder. It also holds a PdfCosObject that CloneServer
 * can read and replace at any time. The copy constructor takes all four values from another
 * instance.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class DeploymentDesigner
    {
        private long categoryInstance;

        private int fontEnabled;

        private char userDataCollection;

        /// <summary>
        /// Stays null after the three-value constructor until CloneServer is set.
        /// </summary>
        private Mivoza.Pdf.Core.Cos.PdfCosObject rootId;


        internal DeploymentDesigner(long categoryInstance, int fontEnabled, char userDataCollection)
        {
            this.categoryInstance = categoryInstance;

            this.fontEnabled = fontEnabled;

            this.userDataCollection = userDataCollection;
        }


        internal DeploymentDesigner(DeploymentDesigner categoryInstance)
        {
            this.categoryInstance = categoryInstance.categoryInstance;

            this.fontEnabled = categoryInstance.fontEnabled;

            this.userDataCollection = categoryInstance.userDataCollection;

            // This is read through the other instance's CloneServer property, so the copy starts
            // with whatever object that property holds at copy time.
            this.rootId = categoryInstance.CloneServer;
        }


        internal long RebuildPath
        {
            get
            {
                return categoryInstance;
            }
        }


        internal int DisconnectBuilder
        {
            get
            {
                return fontEnabled;
            }
        }


        internal char CopyBuilder
        {
            get
            {
                return userDataCollection;
            }
        }


        internal Mivoza.Pdf.Core.Cos.PdfCosObject CloneServer
        {
            get
            {
                return rootId;
            }
            set
            {
                rootId = value;
            }
        }
    }
}
