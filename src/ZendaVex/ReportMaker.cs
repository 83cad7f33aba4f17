/*
 * Prepares an on-screen report control. It builds a poverka report generator from the owner, form
 * number, units and report type, wraps each analysis result in a report data item, and hands both
 * to the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZendaVex
{
    /// <summary>
    /// Класс для создания/печати картинки отчета 
    /// </summary>
    class ReportMaker
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ReportMaker() { }

        public void MakeReport(
            ReportViewer.ReportOnScreenControl ctrl,
            List<ResultAnalizer> values,
            bool printCalibr,
            string strOwner,
            string formNumber,
            PoverkaUnits poverkaUnits,
            int iReportType)
        {
            int pos;

            ReportGenerator_Poverka reportGenerator = null;
            List<ReportViewer.ReportData> rdata = null;

            ReportGenerator_Poverka.ReportType repType;
            try
            {
                repType = (ReportGenerator_Poverka.ReportType)iReportType;
            }
            catch (Exception)
            {
                repType = ReportGenerator_Poverka.ReportType.rostest_report;
            }
               
            reportGenerator = new ReportGenerator_Poverka(strOwner, formNumber, poverkaUnits, repType);
            reportGenerator.PrintCalibr = printCalibr;
            // With null or empty values, rdata stays null, so the control receives null rather
            // than an empty list.
            if (values != null && values.Count > 0)
            {
                rdata = new List<ReportViewer.ReportData>();
                // One ReportData_Poverka per result, kept in the input order.
                for (pos = 0; pos < values.Count; pos++)
                    rdata.Add(new ReportData_Poverka(values[pos]));
            }
            ctrl.ReportGenerator = reportGenerator;
            ctrl.ReportData = rdata;
        }
    }

}
