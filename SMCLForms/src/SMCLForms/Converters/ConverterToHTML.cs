/*
 * Renders an SMCL sequence node to HTML through a layout configured for paper output. The
 * constructor builds and configures that layout once. The public flags are then turned into
 * converter parameters on each call of the parameterised overloads. Output goes either to a file
 * stream or to a returned string.
 */
using System.IO;
using System.Windows.Forms;

using Evnorio.Smcl;
using Evnorio.Smcl.UI;

using SMCLForms.Layout;
using Evnorio.Smcl.DOM;

namespace SMCLForms.Converters
{
    public class ConverterToHTML
    {
        #region Класс ConverterToHTML вспомоготельный для конвертации визульного представления
        /// <summary>
        /// Read on every call of the two font-taking overloads, so set these flags before calling;
        /// the parameterless overload ignores all three.
        /// </summary>
        public bool EditableHTML;
        public bool Hyphenation;
        public bool FixedHTMLLayout;

        /// <summary>
        /// Built once per instance, so every conversion renders the same data source with the same
        /// exclusion mode.
        /// </summary>
        SmclLayout smclPaperLayout = null;

        /// <summary>
        /// Targets paper layout, with the given node as data source and the given rule for
        /// excluding omitted nodes.
        /// </summary>
        public ConverterToHTML(SmclSequenceNode smclSequenceNode, OmittedNodesExclusionBoundary exclMode)
        {
            smclPaperLayout = new SmclLayout();

            smclPaperLayout.LayoutTarget = LayoutTarget.Paper;
            smclPaperLayout.DataSource = smclSequenceNode;
            smclPaperLayout.OmittedNodesExclusionBoundary = exclMode;

        }

        /// <summary>
        /// Writes the HTML to a file, creating or truncating it. The stream is closed even if
        /// ConvertTo throws.
        /// </summary>
        public void SaveAsHTML(string strFileName, System.Drawing.Font font)
        {
            FileStream fs = new FileStream(strFileName, FileMode.Create);
            SmclHtmlConverterParameters converterParams = new SmclHtmlConverterParameters();
            converterParams.Font = font;
            converterParams.Editable = EditableHTML;

            // Hyphenation on means a break is allowed after every character; off disables
            // breaking.
            if (Hyphenation)
                converterParams.HyphenationMode = HyphenationMode.BreakAfterEachCharacter;
            else
                converterParams.HyphenationMode = HyphenationMode.None;

            // Passed to the converter under the CSS property name table-layout: fixed makes column
            // widths independent of cell content, auto sizes them to it.
            if (FixedHTMLLayout) 
                converterParams["table-layout"] = "fixed";
            else
                converterParams["table-layout"] = "auto";

            try
            {
                smclPaperLayout.ConvertTo(fs, "text/html", converterParams);
            }
            finally
            {
                fs.Close();
            }

        }

        /// <summary>
        /// Builds the same parameters as the file overload but returns the HTML as a string instead
        /// of writing it to a stream.
        /// </summary>
        public string SaveAsHTML (System.Drawing.Font font)
        {

            SmclHtmlConverterParameters converterParams = new SmclHtmlConverterParameters();
            converterParams.Font = font;
            converterParams.Editable = EditableHTML;
            if (Hyphenation)
                converterParams.HyphenationMode = HyphenationMode.BreakAfterEachCharacter;
            else
                converterParams.HyphenationMode = HyphenationMode.None;
            if (FixedHTMLLayout)
                converterParams["table-layout"] = "fixed";
            else
                converterParams["table-layout"] = "auto";

            return smclPaperLayout.ConvertTo("text/html", converterParams);

        }

        /// <summary>
        /// Converts with default settings only, without the font or any of the three flags.
        /// </summary>
        public string SaveAsHTML()
        {
            return smclPaperLayout.ConvertTo("text/html");
        }
        #endregion
    }
}
