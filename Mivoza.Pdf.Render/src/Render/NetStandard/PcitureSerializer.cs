/*
 * Carries per-item settings: a few doubles and an int, a linked FunctionToken, flags, three
 * WindowProvider references and several ushort tables. DeployLine and DisconnectSymbol look up a
 * code in a flat table of (start, end, value) triples by binary search. They copy the matching
 * triple, or a default triple, into a caller's double array. NavigateClient turns a code into
 * another value through the FunctionToken's DockingPaneScope, an optional WindowProvider and an
 * optional ushort index table.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class PcitureSerializer
    {
        private int idLength;

        private double parentGenerator;

        private double previousKeywords;

        private double childKeywords;

        private double addressCollection;

        private double versionPosition;

        private double windowHandle;

        private FunctionToken handlerLength;

        private bool timerLength;

        private bool valuesDisposed;

        private WindowProvider previousPropStore;

        private WindowProvider idCollection;

        private WindowProvider colorCount;

        /// <summary>
        /// Optional index table used by NavigateClient; codes outside its bounds fall through
        /// unchanged.
        /// </summary>
        private ushort[] generatorInstance;

        private ushort[] dataSet;

        /// <summary>
        /// Fallback triple that DeployLine and DisconnectSymbol copy out when no range matches or
        /// no range table is set.
        /// </summary>
        private ushort[] nextQuery;

        /// <summary>
        /// Flat list of (start, end, value) triples. The binary searches need the triples ordered
        /// by start with non-overlapping ranges, and the Length / 3 count ignores a trailing
        /// partial triple.
        /// </summary>
        private ushort[] childWrapper;

        /// <summary>
        /// A new instance starts with the default triple set, an empty ReduceSymbol table,
        /// DetachOutline true and no range table. Lookups therefore return the default triple until
        /// ResolveDirectory is assigned.
        /// </summary>
        internal PcitureSerializer()
        {
            this.nextQuery = new ushort[]
            {
                0,
                65535,
                1000
            };
            this.dataSet = new ushort[0];
            this.valuesDisposed = true;
        }

        internal int SearchServer
        {
            get
            {
                return this.idLength;
            }
            set
            {
                this.idLength = value;
            }
        }

        internal double ExitDisk
        {
            get
            {
                return this.parentGenerator;
            }
            set
            {
                this.parentGenerator = value;
            }
        }

        internal double ClearImage
        {
            get
            {
                return this.previousKeywords;
            }
            set
            {
                this.previousKeywords = value;
            }
        }

        internal double SortNetwork
        {
            get
            {
                return this.childKeywords;
            }
            set
            {
                this.childKeywords = value;
            }
        }

        internal double ClearDatabase
        {
            get
            {
                return this.addressCollection;
            }
            set
            {
                this.addressCollection = value;
            }
        }

        internal double JoinBitmap
        {
            get
            {
                return this.versionPosition;
            }
            set
            {
                this.versionPosition = value;
            }
        }

        internal double DisposeWindow
        {
            get
            {
                return this.windowHandle;
            }
            set
            {
                this.windowHandle = value;
            }
        }

        internal FunctionToken ExtractDirectory
        {
            get
            {
                return this.handlerLength;
            }
            set
            {
                this.handlerLength = value;
            }
        }

        internal bool SaveStore
        {
            get
            {
                return this.timerLength;
            }
            set
            {
                this.timerLength = value;
            }
        }

        internal bool DetachOutline
        {
            get
            {
                return this.valuesDisposed;
            }
            set
            {
                this.valuesDisposed = value;
            }
        }

        internal WindowProvider TestStream
        {
            get
            {
                return this.previousPropStore;
            }
            set
            {
                this.previousPropStore = value;
            }
        }

        internal WindowProvider ListCommand
        {
            get
            {
                return this.idCollection;
            }
            set
            {
                this.idCollection = value;
            }
        }

        internal WindowProvider UpdateComponent
        {
            get
            {
                return this.colorCount;
            }
            set
            {
                this.colorCount = value;
            }
        }

        internal ushort[] ResolveTextFile
        {
            get
            {
                return this.generatorInstance;
            }
            set
            {
                this.generatorInstance = value;
            }
        }

        internal ushort[] ReduceSymbol
        {
            get
            {
                return this.dataSet;
            }
            set
            {
                this.dataSet = value;
            }
        }

        internal ushort[] RegisterClient
        {
            get
            {
                return this.nextQuery;
            }
            set
            {
                this.nextQuery = value;
            }
        }

        internal ushort[] ResolveDirectory
        {
            get
            {
                return this.childWrapper;
            }
            set
            {
                this.childWrapper = value;
            }
        }

        /// <summary>
        /// Copies the whole matching triple (start, end, value), widened to double, into the first
        /// three slots of the output array, so that array must hold at least three elements.
        /// </summary>
        internal void DeployLine(int idLength, double[] parentGenerator)
        {
            if (this.childWrapper == null)
            {
                Array.Copy(this.nextQuery, parentGenerator, 3);
            }
            else
            {
                bool found = false;
                int low = 0;
                int high = this.childWrapper.Length / 3 - 1;
                while (low <= high)
                {
                    // This parses as (low + high) >> 1, since addition binds tighter than shift.
                    // Example with triples {10,20,500, 30,40,600}: code 35 gives mid 0, and 35 >
                    // 20 moves low to 1; mid 1 then matches, so {30,40,600} is copied. Code 25
                    // moves low to 1, then 25 < 30 sets high to 0, and the loop ends without a
                    // match.
                    int mid = low + high >> 1;
                    if (idLength < this.childWrapper[3 * mid])
                    {
                        high = mid - 1;
                    }
                    else if (idLength > this.childWrapper[3 * mid + 1])
                    {
                        low = mid + 1;
                    }
                    else
                    {
                        Array.Copy(this.childWrapper, 3 * mid, parentGenerator, 0, 3);
                        found = true;
                        break;
                    }
                }
                // Codes in a gap between ranges, below the first range or above the last get the
                // default triple.
                if (!found)
                {
                    Array.Copy(this.nextQuery, parentGenerator, 3);
                }
            }
        }

        /// <summary>
        /// Runs the same search as DeployLine; the explicit int casts change nothing, since ushort
        /// already widens to int in the comparisons.
        /// </summary>
        internal void DisconnectSymbol(int idLength, double[] parentGenerator)
        {
            if (this.childWrapper == null)
            {
                Array.Copy(this.nextQuery, parentGenerator, 3);
            }
            else
            {
                bool found = false;
                int low = 0;
                int high = this.childWrapper.Length / 3 - 1;
                while (low <= high)
                {
                    int mid = low + high >> 1;
                    if (idLength < (int)this.childWrapper[3 * mid])
                    {
                        high = mid - 1;
                    }
                    else if (idLength > (int)this.childWrapper[3 * mid + 1])
                    {
                        low = mid + 1;
                    }
                    else
                    {
                        Array.Copy(this.childWrapper, 3 * mid, parentGenerator, 0, 3);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Array.Copy(this.nextQuery, parentGenerator, 3);
                }
            }
        }

        /// <summary>
        /// Maps a code to another value and needs handlerLength set. When its DetachBitmap is null,
        /// as after a failed FunctionToken.SearchServer, the code is returned as is.
        /// </summary>
        internal int NavigateClient(int idLength)
        {
            int result;
            if (this.handlerLength.DetachBitmap == null)
            {
                result = idLength;
            }
            else
            {
                // With UpdateComponent set, the code passes first through its SearchServer and
                // then through DetachBitmap.FormatResource. Without it, the raw code is used as
                // the table index.
                if (this.colorCount != null)
                {
                    idLength = this.colorCount.SearchServer(idLength);
                    idLength = this.handlerLength.DetachBitmap.FormatResource(idLength);
                }
                // The lookup needs ResolveTextFile set and the code within 0 to Length - 1;
                // otherwise the code itself, possibly remapped, is returned. For example, with no
                // UpdateComponent, code 300 against a 256-entry table comes back as 300.
                if (this.generatorInstance != null && idLength < this.generatorInstance.Length && idLength >= 0)
                {
                    result = (int)this.generatorInstance[idLength];
                }
                else
                {
                    result = idLength;
                }
            }
            return result;
        }
    }
}
