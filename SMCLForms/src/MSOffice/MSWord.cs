/*
 * Drives Word through COM interop, either reading its version or opening a file read-only and
 * saving it as RTF. Each operation starts its own Word instance and quits it in a finally block
 * without saving changes, so no instance is shared between calls. Version hides every failure and
 * returns an empty string, while ConvertToRtf wraps the failure and rethrows it.
 */
using System;
using Word = Microsoft.Office.Interop.Word;
using System.Reflection;

namespace MSOffice
{
    public class MSWord
    {
        public MSWord()
        {
        }
        public string Version
        {
            get
            {
                // Stays empty if Word cannot be started or its version read, because the catch
                // below ignores the error.
                string version = "";
                Word.Application app = null;
                try
                {
                    app = new Word.ApplicationClass();
                    version = app.Version;
                }
                catch (Exception)
                {
                }
                finally
                {
                    // app is still null when starting Word failed, so Quit is only called on an
                    // instance that was created.
                    if (app != null)
                    {
                        // Quit takes its optional arguments by ref as objects; false discards
                        // unsaved changes and Type.Missing leaves the rest at Word's defaults.
                        object saveChanges = false;
                        object originalFormat = Type.Missing;
                        object routeDocument = Type.Missing;
                        app.Quit(ref saveChanges, ref originalFormat, ref routeDocument);
                    }
                }
                return version;
            }
        }
        /// <summary>
        /// Failures are passed on to the caller, after Word has quit, so the caller knows the RTF
        /// file was not written.
        /// </summary>
        public void ConvertToRtf(string FileNameInput, string FileNameRTF)
        {
            Word.Application app = null;
            try
            {
                app = new Word.ApplicationClass();
                Word.Document Doc = null;
                // The input is opened read-only, so only the RTF copy is written.
                object readOnly = true;
                object missing = Type.Missing;
                string s = app.Version;
                app.WindowState = Word.WdWindowState.wdWindowStateNormal;
                object inputFileName = FileNameInput;
                Doc = app.Documents.Open(ref inputFileName, ref missing, ref readOnly,
                    ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing);
                object outputFileName = FileNameRTF;
                // The format argument makes SaveAs write rich text to the output path.
                object fileFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatRTF;
                Doc.SaveAs(ref outputFileName, ref fileFormat, ref missing,
                    ref missing,
                    ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing);
            }
            catch (Exception ex)
            {
                // The message is prefixed and the original exception kept as the inner exception.
                string errStr = "Exception occurred:" + ex.Message;
                throw new Exception(errStr, ex);
            }
            finally
            {
                // This also runs after the rethrow, so Word is quit on both success and failure.
                if (app != null)
                {
                    object saveChanges = false;
                    object originalFormat = Type.Missing;
                    object routeDocument = Type.Missing;
                    app.Quit(ref saveChanges, ref originalFormat, ref routeDocument);
                }
            }
        }
    }
}
