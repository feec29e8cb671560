/*
 * Loads a PDF docket with PdfiumViewer and sends every page to a printer in one call without
 * showing any dialog. It returns null on success, or the logged error text if loading or printing
 * throws.
 */
using System;
using GenLib.Utils;
using PdfiumViewer;

namespace WeighbridgeModule.JasperPrinting
{
    static class DocketPrinter
    {
        /// <summary>
        /// Tag passed to every Logger call from this class.
        /// </summary>
        private static readonly string LogSource = "DocketPrinter";

        /// <summary>
        /// Print docket.
        /// </summary>
        /// <param name="pdfFilename"></param>
        /// <param name="printerName"></param>
        /// <returns>Error message, if any.</returns>
        public static string Print(string pdfFilename, string printerName)
        {
            Logger.Info(LogSource, string.Format("Printing docket \"{0}\" on printer \"{1}\"....", System.IO.Path.GetFileName(pdfFilename), printerName));

            // Use PdfiumViewer to print a pdf
            try
            {
                using (var doc = PdfDocument.Load(pdfFilename))
                {
                    using (var printDialog = new System.Windows.Forms.PrintDialog())
                    {
                        using (var printDoc = doc.CreatePrintDocument())
                        {
                            // The dialog takes the document's PrinterSettings when Document is
                            // assigned, so this must come first for the printer name set below to
                            // reach printDoc.
                            printDialog.Document = printDoc;

                            // A null or empty name leaves the default printer in place.
                            if (!string.IsNullOrEmpty(printerName))
                                printDialog.PrinterSettings.PrinterName = printerName;

                            printDialog.AllowSomePages = true;
                            printDialog.UseEXDialog = true;

                            printDialog.Document.PrinterSettings.FromPage = 1;
                            // This covers the whole document; for a three-page docket the range is
                            // 1 to 3.
                            printDialog.Document.PrinterSettings.ToPage = doc.PageCount;

                            // Print the document
                            printDialog.Document.Print();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                string error = string.Format("Error occured when printing docket: {0}", exp.Message);
                Logger.Error(LogSource, error);

                return error;
            }

            Logger.Info(LogSource, "Printing docket done.");

            // Null tells the caller that printing succeeded; any text is an error message.
            return null;
        }
    }
}
