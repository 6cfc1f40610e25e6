using System;
using Word = Microsoft.Office.Interop.Word;
using System.Reflection;

namespace MSOffice
{
    /// <summary>
    /// Wraps Word automation; each call starts its own Word instance and quits it before returning.
    /// </summary>
    public class MSWord
    {
        public MSWord()
        {
        }
        public string Version
        {
            get
            {
                // Stays empty when Word cannot be started or queried, so callers get "" rather
                // than an exception.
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
                    // Quit runs even after a failed read so no Word process is left running; null
                    // means startup itself failed.
                    if (app != null)
                    {
                        // First Quit argument false means Word closes without saving changes.
                        object Type4False = false;
                        object Type4ObjMissing1 = Type.Missing;
                        object Type4ObjMissing2 = Type.Missing;
                        app.Quit(ref Type4False, ref Type4ObjMissing1, ref Type4ObjMissing2);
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
                // Passed in the ReadOnly position of Open so the source document is never
                // modified.
                object readOnlyType2True = true;
                object missingType1 = Type.Missing;
                string s = app.Version;
                app.WindowState = Word.WdWindowState.wdWindowStateNormal;
                object InputFileNameType2 = FileNameInput;
                // Interop parameters are ref objects, so literals need boxed locals and unused
                // ones take Type.Missing.
                Doc = app.Documents.Open(ref InputFileNameType2, ref missingType1, ref readOnlyType2True,
                    ref missingType1, ref missingType1, ref missingType1, ref missingType1, ref missingType1,
                    ref missingType1, ref missingType1, ref missingType1, ref missingType1, ref missingType1,
                    ref missingType1, ref missingType1);
                object name2ws = FileNameRTF;
                // Selects rich text as the save format; the output file name alone does not choose
                // it.
                object format2ws = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatRTF;
                Doc.SaveAs(ref name2ws, ref format2ws, ref missingType1,
                    ref missingType1,
                    ref missingType1, ref missingType1, ref missingType1, ref missingType1,
                    ref missingType1, ref missingType1,
                    ref missingType1, ref missingType1, ref missingType1, ref missingType1,
                    ref missingType1, ref missingType1);
            }
            catch (Exception ex)
            {
                string errStr = "Exception occurred:" + ex.Message;
                throw new Exception(errStr, ex);
            }
            finally
            {
                // Quitting without saving discards the open document, but SaveAs has already
                // written the RTF copy.
                if (app != null)
                {
                    object Type4False = false;
                    object Type4ObjMissing1 = Type.Missing;
                    object Type4ObjMissing2 = Type.Missing;
                    app.Quit(ref Type4False, ref Type4ObjMissing1, ref Type4ObjMissing2);
                }
            }
        }
    }
}
