/*
 * Builds a billing report for one period. Completed interventions are fetched, grouped by building
 * and expanded into one row per invoiced material, and per-building totals are computed. The rows
 * and totals are rendered to a PDF and saved. The public GenerateInvoice drives this flow: it
 * raises progress events, calls GenerateInvoiceData, stops when there are no rows, then calls the
 * private GenerateInvoice to render and save. The cancellation token is checked before and after
 * rendering.
 */
using VELTADEX.DAL;
using VELTADEX.DTO;
using VELTADEX.Interfaces;
using VELTADEX.Maintenance.Client.Admin.Contracts;
using VELTADEX.Maintenance.Entities.EntityModels;
using VELTADEX.Maintenance.Reports.Models;
using VELTADEX.Reports.Generators;
using VELTADEX.UTL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VELTADEX.Maintenance.Reports
{
    public class MaintenanceInvoiceReportGenerator : ReportGeneratorBase
    {
        private readonly IInterventionService interventionService;
        private readonly ICondominioService commonholdService;
        /// <summary>
        /// The licence is given in from outside and handed back to the base class through
        /// GetLicenca.
        /// </summary>
        private readonly TLicenca licenca;

        public MaintenanceInvoiceReportGenerator(ICondominioService commonholdService, IPersistanceHandler persistanceHandler, IInterventionService interventionService, TLicenca licenca, CancellationToken? token = null) : base(persistanceHandler, token)
        {
            this.interventionService = interventionService;
            this.commonholdService = commonholdService;
            this.licenca = licenca;
        }

        protected override TLicenca GetLicenca()
        {
            return licenca;
        }

        /// <summary>
        /// Returns false when nothing qualifies, on cancellation, or on error. The filter argument
        /// is not used.
        /// </summary>
        public async Task<bool> GenerateInvoice(VELTADEX.Entities.Search.SearchFilter filter, DateTime start, DateTime end)
        {
            MaintenanceDocumentType doc = MaintenanceDocumentType.Invoice;
            bool ret = true;
            try
            {
                // On success the started and ended events each fire twice, once here and once
                // inside the private overload.
                OnReportStarted(new GeraReportEventArgs(doc.Description));
                InvoiceReportWrapper rep = await GenerateInvoiceData(filter, start, end);
                // When there are no rows, ReportEnded is not raised; only the cancelled event is.
                if (rep.InvoiceReports.Count == 0)
                {
                    OnReportCancelled(new GeraReportMessageEventArgs("No reports to process!", doc.Description));
                    return false;
                }
                // Having no token, or a token that has not been cancelled, lets the work go ahead.
                if (_token == CancellationToken.None || _token.IsCancellationRequested == false)
                    ret = GenerateInvoice(rep, doc);
                else
                    ret = false;
                OnReportEnded(new GeraReportEventArgs(doc.Description));
            }
            catch (Exception ex)
            {
                // Exceptions rethrown by GenerateInvoiceData end up here, so the caller gets false
                // instead of an exception.
                log.Error(ex, "Intervention invoice generation");
                OnReportCancelled(new GeraReportMessageEventArgs(ex.Message, doc.Description));
                ret = false;
            }
            return ret;
        }

        private bool GenerateInvoice(InvoiceReportWrapper reports, MaintenanceDocumentType tipodoc)
        {
            OnReportStarted(new GeraReportEventArgs(tipodoc.Description));

            try
            {
                var reportParams = new List<Microsoft.Reporting.WinForms.ReportParameter>();

                // If cancellation is requested, the method returns false without raising an ended
                // or cancelled event. The outer method still raises ReportEnded afterwards.
                if (_token != CancellationToken.None && _token.IsCancellationRequested == true)
                    return false;

                // Detail rows fill the first data source and per-building totals the second. The
                // parameter list is empty.
                byte[] bytes = GeneratePDF<InvoiceReport, InvoiceReportSummary, InvoiceReport>(MaintenanceDocumentType.Invoice.ToString(), ReportFormat.Pdf, 
                    reports.InvoiceReports, reports.InvoiceReportSummaries, null, reportParams);
                
                // A second check after rendering, which may take a while, keeps a cancelled run
                // from saving the file.
                if (_token != CancellationToken.None && _token.IsCancellationRequested == true)
                    return false;

                // The file is saved under the Invoice type name, with "InterventionsInvoice" as the
                // file label.
                PersistanceHandler.SavePDF(tipodoc.ToString(), null, bytes, "InterventionsInvoice");
            }
            catch (Exception ex)
            {
                log.Error(ex, "MaintenanceInvoiceReportGenerator GenerateInvoice");
                OnReportCancelled(new GeraReportMessageEventArgs(ex.Message, tipodoc.Description));
                return false;
            }

            OnReportEnded(new GeraReportEventArgs(tipodoc.Description));
            return true;
        }

        public async Task<InvoiceReportWrapper> GenerateInvoiceData(VELTADEX.Entities.Search.SearchFilter filter, DateTime start, DateTime end)
        {
            try
            {
                List<InvoiceReport> invoices = new List<InvoiceReport>();
                // Interventions are fetched only by date range.
                var interventions = await interventionService.FindAsync(start, end);
                
                // Only interventions with StatusId above 5 are billed, and they are grouped by
                // building id.
                var interventionsGrouped = interventions.Where(x => x.StatusId > 5).GroupBy(x => x.CommonholdId);
                foreach (IGrouping<string, Maintenance.Entities.Intervention> commonholdInterventions in interventionsGrouped)
                {
                    // Each building is looked up once and then shared by all of its rows.
                    var commonhold = await commonholdService.GetCondominio(commonholdInterventions.Key);
                    
                    foreach (Maintenance.Entities.Intervention intervention in commonholdInterventions)
                    {
                        // Interventions without an invoice are skipped silently.
                        InterventionInvoiceEntityModel invoice = await interventionService.GetInvoiceAsync(intervention.Id);
                        if (invoice == null)
                            continue;
                        // A null Materials list makes the comparison false, so that case takes the
                        // no-material branch.
                        if (invoice.Materials?.Count > 0)
                        {
                            // Every row of an intervention carries the same material total. For
                            // example, materials 2 × 10 and 1 × 5 give 25 on both rows.
                            decimal materialsTotalPrice = invoice.Materials.Sum(x => x.UnitPrice * x.Quantity);
                            // ALL invoice materials pour out into separate line totals
                            foreach (InterventionInvoiceMaterialEntityModel material in invoice.Materials)
                            {
                                InvoiceReport invoiceRpt = CreateInvoiceReport(commonholdInterventions, commonhold, intervention, invoice, materialsTotalPrice, material);
                                invoices.Add(invoiceRpt);
                            }
                        }
                        else
                        {
                            // An intervention with no materials still produces one row, with a
                            // material total of zero and empty material fields.
                            InvoiceReport invoiceRpt = CreateInvoiceReport(commonholdInterventions, commonhold, intervention, invoice, decimal.Zero, null);
                            invoices.Add(invoiceRpt);
                        }
                    }
                }
                // Only the first row of each visit is kept so that repeated material rows are not
                // summed twice. Totals are grouped by building. Example: margin 1.5 h at rate 20
                // adds 30.
                var reportSummaries = invoices.GroupBy(x => x.InterventionId, (key, g) => g.First()).GroupBy(x => (x.CommonholdId, x.CommonholdName)).Select(x => new InvoiceReportSummary()
                {
                    CommonholdName = x.Key.CommonholdName,
                    TotalTimeMargin = x.Sum(y => y.InterventionTimeMargin * y.TechnicianRate),
                    TotalTimeDeclared = x.Sum(y => y.InterventionTimeDeclared * y.TechnicianRate),
                    TotalMaterial = x.Sum(y => y.InterventionTotalMaterialPrice)
                });
                return new InvoiceReportWrapper() { InvoiceReports = invoices, InvoiceReportSummaries = reportSummaries.ToList() };
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown so that the public GenerateInvoice can report
                // it.
                log.Error(ex, "MaintenanceInvoiceReportGenerator GenerateInvoiceData");
                throw;
            }
        }

        /// <summary>
        /// Builds one report row. Intervention-level values are copied onto every row, and the
        /// material-specific fields come from the material argument, or are null or zero when it is
        /// null. A null ValidatedOn, or a commonhold key that is not a VELTADEXKey&lt;string&gt;,
        /// throws here.
        /// </summary>
        private static InvoiceReport CreateInvoiceReport(IGrouping<string, Maintenance.Entities.Intervention> commonholdInterventions, Condominio commonhold, 
            Maintenance.Entities.Intervention intervention, InterventionInvoiceEntityModel invoice, decimal totalMaterialsPrice, InterventionInvoiceMaterialEntityModel material)
        {
            InvoiceReport invoiceReport = new InvoiceReport()
            {
                CommonholdId = commonholdInterventions.Key,
                CommonholdName = ((VELTADEXKey<string>)commonhold.Key).Nome,
                CommonholdAddress = commonhold.Morada,
                ValidationDate = intervention.ValidatedOn.Value,
                InterventionId = intervention.Id,
                InterventionObservations = invoice.InitialObservations,
                TechnicianRate = intervention.TechnicianRate ?? decimal.Zero,
                InterventionTime = (decimal)(invoice.TimeDeclared + invoice.TimeMargin),
                InterventionTimeDeclared = (decimal)invoice.TimeDeclared,
                InterventionTimeMargin = (decimal)invoice.TimeMargin,
                InterventionReportObservations = invoice.TechnicianObservations,
                InterventionTotalMaterialPrice = totalMaterialsPrice,
                InterventionTotalTimePrice = (decimal)(invoice.TimeDeclared + invoice.TimeMargin) * (intervention.TechnicianRate ?? decimal.Zero),
                MaterialName = material?.Name,
                MaterialQuantity = material?.Quantity ?? decimal.Zero,
                MaterialValue = material?.UnitPrice ?? decimal.Zero
            };
            // remove sequential new lines that would make the invoice too wide
            if (!string.IsNullOrEmpty(invoiceReport.InterventionObservations))
                invoiceReport.InterventionObservations = invoiceReport.InterventionObservations.Replace("\r\n\r\n", "\r\n");
            // Replace works in one pass, so four line breaks in a row become two.
            if (!string.IsNullOrEmpty(invoiceReport.InterventionReportObservations))
                invoiceReport.InterventionReportObservations = invoiceReport.InterventionReportObservations.Replace("\r\n\r\n", "\r\n");
            return invoiceReport;
        }
    }
}
