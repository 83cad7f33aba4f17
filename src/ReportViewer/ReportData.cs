/*
 * Empty base type for report data; derived classes add the content.
 */
namespace ReportViewer
{
    class ReportData
    {

        public ReportData()
        {
        }

    }
}
