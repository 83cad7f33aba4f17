/*
 * Report data holding a ResultAnalizer that is set by the constructor and can be read or replaced
 * through Results.
 */
using ReportViewer;

namespace ZendaVex
{
    class ReportData_Poverka : ReportData
    {
        private ResultAnalizer _results = null;

        public ReportData_Poverka(ResultAnalizer results)
            :base()
        {
            _results = results;
        }

        public ResultAnalizer Results
        {
            get { return _results; }
            set { _results = value; }
        }
    }
}
