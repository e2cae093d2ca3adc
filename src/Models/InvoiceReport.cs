/*
 * Holds one invoice detail row: either one material of one intervention, or the whole intervention
 * when it has no materials.
 */
using System;

namespace VELTADEX.Maintenance.Reports.Models
{
    public class InvoiceReport
    {
        public int InterventionId { get; set; }
        public string CommonholdId { get; set; }
        public string CommonholdName { get; set; }
        public string CommonholdAddress { get; set; }

        public string InterventionObservations { get; set; }
        public string InterventionReportObservations { get; set; }
        public DateTime ValidationDate { get; set; }
        public decimal TechnicianRate { get; set; }

        /// <summary>
        /// Holds InterventionTimeDeclared plus InterventionTimeMargin.
        /// </summary>
        public decimal InterventionTime { get; set; }
        public decimal InterventionTimeMargin { get; set; }
        public decimal InterventionTimeDeclared { get; set; }

        public decimal InterventionTotalTimePrice { get; set; }
        /// <summary>
        /// Holds the full material total of the intervention, repeated on each of its material
        /// rows.
        /// </summary>
        public decimal InterventionTotalMaterialPrice { get; set; }

        public string MaterialName { get; set; }
        public decimal MaterialQuantity { get; set; }
        public decimal MaterialValue { get; set; }
        
    }
}
