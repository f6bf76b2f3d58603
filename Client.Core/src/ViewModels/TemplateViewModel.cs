/*
 * Collects every element of a template that carries at least one formula into one sequence,
 * exposed by IFormulas. In order, it joins the template's fields, its pages, the field positions
 * on those pages, and then the tabs, sections and positions of its data layouts. Null entries are
 * skipped, as are elements whose Formulas is null or empty. The query is built on the first read
 * and kept in _iFormulas, so later reads return that same deferred query instead of rebuilding it.
 */
using System.Collections.Generic;
using System.Linq;
using FieldPositionDef = DrabeRia.Common.Contracts.Shared.Types.FieldPositionDef;
using TemplateDef = DrabeRia.Common.Contracts.Shared.Types.TemplateDef;
using IFormula = DrabeRia.Common.Contracts.Shared.Types.IFormula;

namespace Client.Core.ViewModels
{
    public class TemplateViewModel : TemplateDef
    {
        public Dictionary<string, Client.Core.DataAccessLayer.File> FileIdsToFiles { get; set; }

        /// <summary>
        /// Casts each entry of DataLayouts to DataLayout and builds a new list on every read; Cast
        /// throws if any entry is not a DataLayout.
        /// </summary>
        public List<DataLayout> DataLayoutVMs => DataLayouts.Cast<DataLayout>().ToList();

        public bool AllFilesExist { get; set; }

        /// <summary>
        /// Stays null until IFormulas is first read; after that it holds the composed query, and
        /// nothing in this class resets it.
        /// </summary>
        private IEnumerable<IFormula> _iFormulas = null;

        /// <summary>
        /// Shared empty fallback for pages whose FieldPositions is null, so SelectMany can flatten
        /// every page without a null check inside the projection.
        /// </summary>
        private static readonly List<FieldPositionDef> EMPTY_POSITIONDEF_LIST = new List<FieldPositionDef>();

        public IEnumerable<IFormula> IFormulas
        {
            get
            {
                // Whether Pages and DataLayouts are present is decided only on this first read,
                // but because LINQ is deferred, the elements inside them are read again each time
                // the result is enumerated.
                if (this._iFormulas == null)
                {
                    this._iFormulas = this.Fields.Where(x => x.Formulas != null && x.Formulas.Count > 0);

                    if (this.Pages != null && this.Pages.Any())
                    {
                        this._iFormulas = this._iFormulas.Concat(
                            this.Pages.Where(fp => fp != null)
                                .Where(x => x.Formulas != null && x.Formulas.Count > 0)
                        );
                        this._iFormulas = this._iFormulas.Concat(
                            this.Pages.Where(fp => fp != null)
                                .SelectMany(
                                    x => x.FieldPositions != null
                                        ? x.FieldPositions.Where(fp => fp != null)
                                        : EMPTY_POSITIONDEF_LIST
                                )
                                .Where(x => x.Formulas != null && x.Formulas.Count > 0)
                        );
                    }

                    if (this.DataLayouts != null && this.DataLayouts.Any())
                    {
                        this._iFormulas = this._iFormulas.Concat(
                            this.DataLayoutVMs.SelectMany(x => x.DataLayoutTabVMs.Where(fp => fp != null))
                                .Where(x => x.Formulas != null && x.Formulas.Count > 0)
                        );

                        this._iFormulas = this._iFormulas.Concat(
                            this.DataLayoutVMs.SelectMany(x => x.DataLayoutTabVMs.Where(fp => fp != null))
                                .SelectMany(x => x.DataLayoutSections.Where(fp => fp != null))
                                .Where(x => x.Formulas != null && x.Formulas.Count > 0)
                        );

                        this._iFormulas = this._iFormulas.Concat(
                            this.DataLayoutVMs.SelectMany(x => x.DataLayoutTabVMs.Where(fp => fp != null))
                                .SelectMany(x => x.DataLayoutSections.Where(fp => fp != null))
                                .SelectMany(x => x.DataLayoutPositions.Where(fp => fp != null))
                                .Where(x => x.Formulas != null && x.Formulas.Count > 0)
                        );
                    }
                }
                return this._iFormulas;
            }
        }
    }
}
