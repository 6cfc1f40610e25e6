// Stand-in for Microsoft Word and its interop assembly Microsoft.Office.Interop.Word, which these
// machines lack: only the members MSOffice/MSWord.cs calls. It reports version "11.0"; a document
// opened from HTML keeps the page's text, and SaveAs in wdFormatRTF writes that text as an RTF file.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Imitates Word's application, document collection and document: an opened HTML file becomes
	/// plain text, and Document writes it out again as minimal RTF.
	/// </summary>
	public enum WdWindowState
	{
		wdWindowStateNormal = 0
	}

	public enum WdSaveFormat
	{
		wdFormatRTF = 6
	}

	public interface Application
	{
		string Version { get; }
		WdWindowState WindowState { get; set; }
		Documents Documents { get; }
		void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
	}

	public class ApplicationClass : Application
	{
		private Documents _Documents = new Documents();

		public string Version { get { return "11.0"; } }
		public WdWindowState WindowState { get; set; }
		public Documents Documents { get { return _Documents; } }

		/// <summary>
		/// The body is empty in this stub, whereas Word's Quit closes the application.
		/// </summary>
		public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
		}
	}

	public class Documents
	{
		public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
			ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
			ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
			ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog)
		{
			string html = File.ReadAllText((string) FileName);
			html = Regex.Replace(html, "<(script|style|head)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace(html, "<(br|/p|/tr|/div|/h\\d)[^>]*>", "\n", RegexOptions.IgnoreCase);
			html = Regex.Replace(html, "<(/td|/th)[^>]*>", " ", RegexOptions.IgnoreCase);
			html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
			return new Document(Regex.Replace(html, "[ \t\r]*\n\\s*", "\n").Trim());
		}
	}

	public class Document
	{
		private string _Text;

		internal Document(string text)
		{
			_Text = text;
		}

		public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
			ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
			ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
			ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
		{
			// Any format other than RTF throws in this stub, whereas Word's SaveAs also writes its
			// other save formats.
			if (!WdSaveFormat.wdFormatRTF.Equals(FileFormat))
				throw new NotSupportedException("Only wdFormatRTF is supported");
			StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Times New Roman;}}\\f0 ");
			foreach (char c in _Text)
			{
				if (c == '\n')
					rtf.Append("\\par\n");
				else if (c == '\\' || c == '{' || c == '}')
					rtf.Append('\\').Append(c);
				else if (c > 127)
					rtf.Append("\\u").Append((int) (short) c).Append('?');
				else
					rtf.Append(c);
			}
			File.WriteAllText((string) FileName, rtf.Append("\\par}").ToString(), System.Text.Encoding.ASCII);
		}
	}
}
