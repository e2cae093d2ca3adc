/*
 * Runs both report generators against in-memory sample data, writing all output into the folder
 * given as the first argument. Two buildings and three interventions are loaded, the invoice
 * generator runs for November 2026 with its events printed to the console, and the saved PDFs are
 * listed; then an intervention request is generated for a technician, and the mails written to the
 * handler's mail subfolder are listed.
 */
using VELTADEX.DAL;
using VELTADEX.DTO;
using VELTADEX.Host;
using VELTADEX.Maintenance.Entities;
using VELTADEX.Maintenance.Entities.EntityModels;
using VELTADEX.Maintenance.Reports;
using VELTADEX.Reports.DTO;
using VELTADEX.UTL;
using System;
using System.Collections.Generic;
using System.IO;

// The constructor creates args[0]/mail, so the mail listing at the end finds an existing folder.
var persistance = new FolderPersistanceHandler(args[0]);
var buildings = new InMemoryCondominioService();
buildings.Condominios["C1"] = new Condominio { Key = new VELTADEXKey<string> { Nome = "Edifício Aurora" } };
buildings.Condominios["C2"] = new Condominio { Key = new VELTADEXKey<string> { Nome = "Edifício Tejo" } };
var visits = new InMemoryInterventionService();
visits.Interventions.Add(new Intervention { Id = 1, CommonholdId = "C1", StatusId = 6, ValidatedOn = new DateTime(2026, 11, 3), TechnicianRate = 20 });
visits.Interventions.Add(new Intervention { Id = 2, CommonholdId = "C2", StatusId = 7, ValidatedOn = new DateTime(2026, 11, 10), TechnicianRate = 25 });
// No ValidatedOn: the in-memory FindAsync compares a null date as false, so this intervention
// never falls in a date range, and it has no invoice entry.
visits.Interventions.Add(new Intervention { Id = 3, CommonholdId = "C1", StatusId = 2 });
// By the arithmetic the tests check, this gives 2 h × 20 = 40 of time, 0.5 × 20 = 10 of margin and
// 1 × 35 + 4 × 1.5 = 41 of materials.
visits.Invoices[1] = new InterventionInvoiceEntityModel { InitialObservations = "Fuga de água", TimeDeclared = 2, TimeMargin = 0.5,
    Materials = new List<InterventionInvoiceMaterialEntityModel> { new() { Name = "Torneira", Quantity = 1, UnitPrice = 35 }, new() { Name = "Vedante", Quantity = 4, UnitPrice = 1.5m } } };
visits.Invoices[2] = new InterventionInvoiceEntityModel { InitialObservations = "Luzes das escadas", TimeDeclared = 1, TimeMargin = 0.25 };

var invoice = new MaintenanceInvoiceReportGenerator(buildings, persistance, visits, new TLicenca { Nome = "Gestão Predial Lda" });
invoice.ReportStarted += (sender, e) => Console.WriteLine("Started: " + e.Description);
invoice.ReportEnded += (sender, e) => Console.WriteLine("Ended: " + e.Description);
invoice.ReportCancelled += (sender, e) => Console.WriteLine($"Cancelled: {e.Description} ({e.Message})");
await invoice.GenerateInvoice(null, new DateTime(2026, 11, 1), new DateTime(2026, 11, 30));
Console.WriteLine("PDF: " + string.Join(", ", Directory.GetFiles(args[0], "*.pdf")));

// Unlike GenerateInvoice this call is not awaited; the tests expect it to mail a PDF named
// Intervention.pdf to the given address.
new InterventionReportGenerator(persistance).GenerateIntervention(new InterventionReport { Id = 3, Commonhold = "Edifício Aurora", CreatedOn = DateTime.Today, Priority = "Alta", Status = "Aberto",
    Technician = "Rui Costa", InitialObservations = "Porta da garagem avariada", CreatedBy = "Ana Sousa",
    Contacts = new List<InterventionContactReport> { new() { Name = "Porteiro", Phone = "912 345 678" }, new() { Name = "Administração", Phone = "213 456 789" } } }, "rui.costa@example.pt");
Console.WriteLine("Mail: " + string.Join(", ", Directory.GetFiles(persistance.MailFolder, "*.eml")));
