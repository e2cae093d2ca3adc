/*
 * Holds the detail rows and building totals that are rendered together.
 */
using System.Collections.Generic;

namespace VELTADEX.Maintenance.Reports.Models
{
    public class InvoiceReportWrapper
    {
        public List<InvoiceReport> InvoiceReports { get; set; }
        public List<InvoiceReportSummary> InvoiceReportSummaries { get; set; }
    }
}
