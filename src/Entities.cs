/*
 * Plain data types shared by the generators, the services and the tests: the intervention request
 * report with its contacts, the intervention and its invoice data with materials, the two service
 * contracts that supply them, and the building with its name key.
 */
using VELTADEX.DTO;
using VELTADEX.Maintenance.Entities;
using VELTADEX.Maintenance.Entities.EntityModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTADEX.Reports.DTO
{
    public class InterventionReport
    {
        public int Id { get; set; }
        public string Commonhold { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public string Technician { get; set; }
        public string InitialObservations { get; set; }
        /// <summary>
        /// When true, the tests expect the request PDF to show "Revisão geral: Sim".
        /// </summary>
        public bool FullSweep { get; set; }
        public string CreatedBy { get; set; }
        public List<InterventionContactReport> Contacts { get; set; }
    }

    public class InterventionContactReport
    {
        public string Name { get; set; }
        public string Phone { get; set; }
    }
}

namespace VELTADEX.Maintenance.Entities
{
    public class Intervention
    {
        public int Id { get; set; }
        public string CommonholdId { get; set; }
        public int StatusId { get; set; }
        /// <summary>
        /// Nullable; in the in-memory service a null date never falls within a FindAsync range.
        /// </summary>
        public DateTime? ValidatedOn { get; set; }
        /// <summary>
        /// The tests expect building totals to multiply this by TimeDeclared and by TimeMargin: 3 h
        /// at 30 gives 90.
        /// </summary>
        public decimal? TechnicianRate { get; set; }
    }
}

namespace VELTADEX.Maintenance.Entities.EntityModels
{
    public class InterventionInvoiceEntityModel
    {
        public List<InterventionInvoiceMaterialEntityModel> Materials { get; set; }
        public string InitialObservations { get; set; }
        public string TechnicianObservations { get; set; }
        public double TimeDeclared { get; set; }
        public double TimeMargin { get; set; }
    }

    public class InterventionInvoiceMaterialEntityModel
    {
        public string Name { get; set; }
        /// <summary>
        /// Quantity × UnitPrice per material, summed per intervention in the tests: 2 × 5 + 1 × 10
        /// = 20.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
    }
}

namespace VELTADEX.Maintenance.Client.Admin.Contracts
{
    public interface IInterventionService
    {
        Task<IEnumerable<Intervention>> FindAsync(DateTime start, DateTime end);
        /// <summary>
        /// May yield null; the tests expect an intervention without invoice data to be left out of
        /// the invoice.
        /// </summary>
        Task<InterventionInvoiceEntityModel> GetInvoiceAsync(int interventionId);
    }
}

namespace VELTADEX.Interfaces
{
    public interface ICondominioService
    {
        Task<Condominio> GetCondominio(string id);
    }
}

namespace VELTADEX.DTO
{
    public class Condominio
    {
        /// <summary>
        /// Untyped; the shown callers put a VELTADEXKey&lt;string&gt; here, whose Nome is the
        /// building name the invoice shows.
        /// </summary>
        public object Key { get; set; }
        public string Morada { get; set; }
    }
}

namespace VELTADEX.UTL
{
    public class VELTADEXKey<T>
    {
        public string Nome { get; set; }
    }
}

namespace VELTADEX.Entities.Search
{
    public class SearchFilter
    {
    }
}
