/*
 * Keeps the HTML converter's settings as strings in the inherited keyed store, with typed
 * properties that convert to and from them. The Font setter splits a font into css: entries, then
 * saves CssStyle's joined block under "css-style".
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;


namespace Evnorio.Smcl.UI {
    /// <summary>
    /// <para>
    /// This class contains the parameters of the HTML converter.
    /// CSS settings are stored under keys prefixed with "css:"; see the 'CssStyle' property.
    /// </para>
    /// <para>
    /// The converter settings which are not specified below
    /// are specified for the <see cref="SmclLayoutConverterParameters" />.
    /// </para>
    /// </summary>
[Serializable] public class SmclHtmlConverterParameters : SmclLayoutConverterParameters {

    protected SmclHtmlConverterParameters (SerializationInfo info, StreamingContext context) : base (info, context) {}

    public SmclHtmlConverterParameters () {
        // Setting Font first writes the four css: font entries and the "css-style" block, built
        // from DefaultFont.
        Font                    = DefaultFont;
        HyphenationMode         = HyphenationMode.BreakAfterEachCharacter;
        this ["table-layout"]   = "fixed";
    }

    /// <summary>
    /// Each key starting with "css:" becomes one declaration without the prefix, so css:font-size =
    /// 10pt gives "font-size: 10pt;". Every key is cast to string.
    /// </summary>
    public string CssStyle { get { StringBuilder c = new StringBuilder (); foreach (System.Collections.DictionaryEntry d in this) {
        if (( (string) d.Key ).StartsWith ("css:")) {
        c.AppendFormat ("{0}: {1};\r\n", ( (string) d.Key ).Substring ("css:".Length), d.Value); } } return c.ToString (); } }

    public bool Editable { get { return SmclNormFormats.ToBoolean (this ["editable"], false); } set {
                                    this ["editable"] = System.Xml.XmlConvert.ToString (value); } }

    public static Font DefaultFont = new Font ("Courier New", 10F, GraphicsUnit.Point);
    
    /// <summary>
    /// Parsing ignores case, and the setter stores the enum name.
    /// </summary>
    public HyphenationMode HyphenationMode { get { return (HyphenationMode)
        Enum.Parse (typeof (HyphenationMode), this ["hyphenation-mode"], true); } set { this ["hyphenation-mode"] = value.ToString(); } }

    /// <summary>
    /// The size is read from the digits before "pt", so "10pt" gives 10. A value without that
    /// pattern makes int.Parse throw.
    /// </summary>
    public Font Font { get { return new Font (this ["css:font-family"], int.Parse (new Regex ("(\\d+)pt").Match (this ["css:font-size"]).Groups [1].Value),
            (this ["css:font-weight"] == "bold" ? FontStyle.Bold : FontStyle.Regular) |
            (this ["css:font-style" ] == "italic" ? FontStyle.Italic : FontStyle.Regular), GraphicsUnit.Point
        ); }
        set {
            this ["css:font-family" ] = value.FontFamily.Name;
            // The cast drops the fraction, so 10.5 points is stored as "10pt".
            this ["css:font-size"   ] = ( (int) value.SizeInPoints) + "pt";
            this ["css:font-weight" ] = value.Bold   ? "bold"   : "normal";
            this ["css:font-style"  ] = value.Italic ? "italic" : "normal";
            // This key has no colon, so CssStyle never includes this block itself.
            this ["css-style"       ] = CssStyle;
        } }
}
}
