// Stand-ins for the calling program's intervention and building services, holding their data in memory.
using VELTADEX.DTO;
using VELTADEX.Interfaces;
using VELTADEX.Maintenance.Client.Admin.Contracts;
using VELTADEX.Maintenance.Entities;
using VELTADEX.Maintenance.Entities.EntityModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTADEX.Host
{
    public class InMemoryInterventionService : IInterventionService
    {
        public List<Intervention> Interventions { get; } = new List<Intervention>();
        public Dictionary<int, InterventionInvoiceEntityModel> Invoices { get; } = new Dictionary<int, InterventionInvoiceEntityModel>();

        public Task<IEnumerable<Intervention>> FindAsync(DateTime start, DateTime end) =>
            Task.FromResult<IEnumerable<Intervention>>(Interventions.Where(x => x.ValidatedOn >= start && x.ValidatedOn <= end).ToList());

        public Task<InterventionInvoiceEntityModel> GetInvoiceAsync(int interventionId) => Task.FromResult(Invoices.GetValueOrDefault(interventionId));
    }

    public class InMemoryCondominioService : ICondominioService
    {
        public Dictionary<string, Condominio> Condominios { get; } = new Dictionary<string, Condominio>();

        public Task<Condominio> GetCondominio(string id) => Task.FromResult(Condominios[id]);
    }
}
