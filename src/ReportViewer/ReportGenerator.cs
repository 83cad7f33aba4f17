/*
 * Base for report rendering, whose virtual hooks do nothing here: subclasses fill Images from
 * report data at a zoom and react to print start and each page.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace ReportViewer
{
    class ReportGenerator
    {
        List < Image>  _img = new List<Image>();

        /// <summary>
        /// Returns the live list rather than a copy.
        /// </summary>
        public List<Image> Images { get { return _img; } }


        public ReportGenerator()
        {
          
        }

        public virtual void GenerateImages(float zoom, Graphics g, List<ReportData> reportDataArray)
        {
           
        }

        public virtual void OnPrintingPage(int page)
        {
        
        }

        public virtual void OnStartPrinting(){
    

        }

        
    }
}
