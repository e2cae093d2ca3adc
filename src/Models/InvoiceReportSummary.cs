/*
 * Holds money totals for one building, shown in the invoice report's summary section.
 */
namespace VELTADEX.Maintenance.Reports.Models
{
    public class InvoiceReportSummary
    {
        public string CommonholdName { get; set; }

        public decimal TotalMaterial { get; set; }
        public decimal TotalTimeDeclared { get; set; }
        public decimal TotalTimeMargin { get; set; }
    }
}
