/*
 * Adds a typed view of the DataLayoutDef tabs.
 */
using System.Collections.Generic;
using System.Linq;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels
{
    public class DataLayout : DataLayoutDef
    {
        private List<DataLayoutTab> _dataLayoutTabVMs;
        /// <summary>
        /// Built on first read and cached, so it reflects the tabs at that moment; Cast throws on
        /// any item that isn't a DataLayoutTab.
        /// </summary>
        public List<DataLayoutTab> DataLayoutTabVMs => _dataLayoutTabVMs ??= DataLayoutTabs.Cast<DataLayoutTab>().ToList();
    }
}
