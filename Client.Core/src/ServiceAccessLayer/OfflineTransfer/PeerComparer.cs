/*
 * Orders transfer targets by Name using ordinal, case-sensitive comparison. A null Name is treated
 * as an empty string, so it sorts before every non-empty name and ties with empty names.
 */
using Client.Core.ViewModels;
using System.Collections.Generic;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer
{
    public class PeerComparer : IComparer<ITransferTargetViewModel>
    {  
        public int Compare(ITransferTargetViewModel x, ITransferTargetViewModel y)
        {
            return string.Compare(x.Name ?? "", y.Name ?? "", System.StringComparison.Ordinal);
        }
    }
}
