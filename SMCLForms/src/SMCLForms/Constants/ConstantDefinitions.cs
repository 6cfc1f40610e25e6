/*
 * Holds the application's fixed text and settings as compile-time constants: its display name,
 * version strings, folder names, the document file extension and open/save dialog filter, progress
 * status messages, the help file name, and a warning shown before large RTF conversions.
 */
using System;

namespace SMCLForms.Constants
{
    internal class ConstantDefinitions
    {
        public const string AppName = "Электронная анкета ALLENO России";
        public const string ProductVersion = "1.15";
        public const string SMCLVersion = "3.9";
        
        public const string DebugDir = "DebugOutput";

        //Master Files

        public const string TemplateDir = "Samples";

        //DOC Files
        public const string DocFileExtension = "smc";
        /// <summary>
        /// Starts with a backslash, so it is appended directly to a directory path that has no
        /// trailing separator.
        /// </summary>
        public const string DocFolder = "\\Documents";
        /// <summary>
        /// Uses the Windows Forms dialog filter format of description|pattern pairs separated by
        /// pipes, giving two choices: the document extension and all files.
        /// </summary>
        public const string DocFileFilter = "smcl document files (*."+DocFileExtension+")|*."+DocFileExtension+"|All files (*.*)|*.*";

        //Progress status 
        public const string status_LoadAndCheckTemplate = "Загрузка и проверка шаблона...";
        public const string status_PreparingEditForm = "Подготовка документа для редактирования...";

        // Help file
        public const string HelpFile = "SMCLForms.chm";

        // Converter warning
        public const string RTFConverterWarning = "Файл, конвертируемый в RTF очень большой." + "\n" +
             "Приложению \"Microsoft Word\", вызываемму для" + "\n" +
             "конвертирования в фоновом режиме, может не" + "\n" +
             "хватить ресурсов операционной системы." + "\n" +
             "____________________________________________" + "\n" +
             "Альтернативный вариант - сохранить документ" + "\n" +
             "в формате HTML, закрыть приложение \"Анкета\", и" + "\n" +
             "открыть HTML файл в Microsoft Word для печати" + "\n" +
             "или преобразования в другие форматы (DOC, RTF)" + "\n" +
             "____________________________________________" + "\n" +
             "Вы хотите продолжить конвертирование ?";

    }
}
