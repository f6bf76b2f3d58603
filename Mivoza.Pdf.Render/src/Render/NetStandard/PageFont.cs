namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// A page font as the renderer uses it: the font program (SortPciture), the descriptor values,
    /// the encoding CMap (FormatDrive) and ToUnicode CMap (ViewSymbol), the code to glyph map
    /// (FreeConfig) and the widths. Widths are triples [first code, last code, width] in DisableForm,
    /// with SelectConfig the default triple; vertical metrics are quintuples [first, last, w1y, vx,
    /// vy] in DisconnectOptions. All metrics are in thousandths of text space.
    /// </summary>
    internal class PageFont
    {
        internal FontProgramLoader SortPciture;
        internal bool CloseActivator;
        internal CMap FormatDrive;
        internal CMap ViewSymbol;
        internal ushort[] FreeConfig;
        internal int[] DisableForm;
        internal int[] SelectConfig = new int[] { 0, 0xffff, 0 };
        internal int[] DisconnectOptions;
        internal bool DeployClient = true;

        internal int CopyCondition;
        internal double TestStream;
        internal double DeployMenuItem;
        internal double SplitSelection;
        internal double SelectAssembly;
        internal double UnregisterPartition;
        internal double UnregisterToolbar;

        internal PageFont()
        {
        }

        /// <summary>
        /// Glyph index of a code: through the code to glyph map when the font has one, else the
        /// code itself.
        /// </summary>
        internal int ViewAssistant(int code)
        {
            if (FreeConfig != null)
            {
                return code >= 0 && code < FreeConfig.Length ? FreeConfig[code] : 0;
            }
            return code;
        }

        /// <summary>
        /// Horizontal advance of a code into metrics[2].
        /// </summary>
        internal void DeployReference(int code, double[] metrics)
        {
            metrics[2] = SelectConfig[2];
            if (DisableForm != null)
            {
                for (int i = 0; i + 2 < DisableForm.Length; i += 3)
                {
                    if (code >= DisableForm[i] && code <= DisableForm[i + 1])
                    {
                        metrics[2] = DisableForm[i + 2];
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Vertical metrics of a code: advance w1y into metrics[2] and the position vector into
        /// metrics[3] and metrics[4]. Codes W2 does not list get the defaults w1y -1000, vx half
        /// the width and vy 880.
        /// </summary>
        internal void ProcessXmlFile(int code, double[] metrics)
        {
            if (DisconnectOptions != null)
            {
                for (int i = 0; i + 4 < DisconnectOptions.Length; i += 5)
                {
                    if (code >= DisconnectOptions[i] && code <= DisconnectOptions[i + 1] && DisconnectOptions[i + 1] != 0)
                    {
                        metrics[2] = DisconnectOptions[i + 2];
                        metrics[3] = DisconnectOptions[i + 3];
                        metrics[4] = DisconnectOptions[i + 4];
                        return;
                    }
                }
            }
            DeployReference(code, metrics);
            metrics[3] = metrics[2] / 2;
            metrics[4] = 880;
            metrics[2] = -1000;
        }
    }
}
