/*
 * Tests the two generators end to end through the folder persistence handler: the intervention
 * request is read back from the written .eml with MimeKit, and the invoice is checked through the
 * saved PDF's text, the order of raised events, and the rows and per-building totals of
 * GenerateInvoiceData.
 */
using MimeKit;
using VELTADEX.DAL;
using VELTADEX.DTO;
using VELTADEX.Host;
using VELTADEX.Maintenance.Client.Admin.Contracts;
using VELTADEX.Maintenance.Entities;
using VELTADEX.Maintenance.Entities.EntityModels;
using VELTADEX.Maintenance.Reports;
using VELTADEX.Reports.DTO;
using VELTADEX.UTL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Maintenance.Reports.Tests
{
    public class InterventionReportGeneratorTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test has its own temporary folder,
        /// which the Single calls below depend on.
        /// </summary>
        private readonly FolderPersistanceHandler persistance = new(Directory.CreateTempSubdirectory().FullName);

        private void Generate(string technicianEmail) => new InterventionReportGenerator(persistance).GenerateIntervention(new InterventionReport
        {
            Id = 7, Commonhold = "Aurora", Technician = "Rui", FullSweep = true,
            Contacts = new() { new() { Name = "Porteiro", Phone = "91" }, new() { Name = "Gestão", Phone = "21" } }
        }, technicianEmail);

        [Fact]
        public void MailsTheRequestPdfToTheTechnician()
        {
            Generate("rui@example.pt");
            var mail = MimeMessage.Load(Directory.GetFiles(persistance.MailFolder).Single());
            Assert.Equal(("rui@example.pt", "Novo pedido de manutenção (Aurora)"), (mail.To.Mailboxes.Single().Address, mail.Subject));
            var attachment = (MimePart)mail.Attachments.Single();
            Assert.Equal("Intervention.pdf", attachment.FileName);
            var pdf = new MemoryStream();
            attachment.Content.DecodeTo(pdf);
            // The stub PDF writer wraps each line as "(line) Tj", so the parentheses match whole
            // lines; Latin-1 decoding keeps the accented letters comparable.
            foreach (string line in new[] { "Pedido: 7", "Técnico: Rui", "Revisão geral: Sim", "Porteiro | 91", "Gestão | 21" })
                Assert.Contains($"({line})", Encoding.Latin1.GetString(pdf.ToArray()));
        }

        [Fact]
        public void AFailureIsThrownAndSendsNothing()
        {
            // A bad address is expected to throw FormatException out of GenerateIntervention and
            // to leave no .eml behind.
            Assert.Throws<FormatException>(() => Generate("not an address"));
            Assert.Empty(Directory.GetFiles(persistance.MailFolder));
        }
    }

    public class MaintenanceInvoiceReportGeneratorTests
    {
        private readonly FolderPersistanceHandler persistance = new(Directory.CreateTempSubdirectory().FullName);
        private readonly InMemoryInterventionService visits = new();
        private readonly InMemoryCondominioService buildings = new();
        private readonly List<string> events = new();
        /// <summary>
        /// Add dates each intervention at start plus its id, so ids 1 to 5 fall on 2 to 6 November,
        /// inside this range.
        /// </summary>
        private readonly DateTime start = new(2026, 11, 1), end = new(2026, 11, 30);

        public MaintenanceInvoiceReportGeneratorTests()
        {
            buildings.Condominios["C1"] = new Condominio { Key = new VELTADEXKey<string> { Nome = "Aurora" } };
            buildings.Condominios["C2"] = new Condominio { Key = new VELTADEXKey<string> { Nome = "Tejo" } };
            Add(1, "C1", 6, 20, new() { TimeDeclared = 2, TimeMargin = 0.5, InitialObservations = "a\r\n\r\nb",
                Materials = new() { new() { Name = "Torneira", Quantity = 2, UnitPrice = 5 }, new() { Name = "Vedante", Quantity = 1, UnitPrice = 10 } } });
            Add(2, "C1", 7, 10, new() { TimeDeclared = 1, TimeMargin = 1, TechnicianObservations = "c\r\n\r\n\r\nd" });
            // The expected data keeps statuses 6, 7 and 9 and leaves out intervention 4, with
            // status 5, and intervention 5, whose invoice data is null.
            Add(3, "C2", 9, 30, new() { TimeDeclared = 3 });
            Add(4, "C2", 5, 30, new() { TimeDeclared = 8 });
            Add(5, "C2", 6, 30, null);
        }

        private void Add(int id, string building, int status, decimal rate, InterventionInvoiceEntityModel invoice)
        {
            visits.Interventions.Add(new Intervention { Id = id, CommonholdId = building, StatusId = status, ValidatedOn = start.AddDays(id), TechnicianRate = rate });
            visits.Invoices[id] = invoice;
        }

        private MaintenanceInvoiceReportGenerator Generator(IInterventionService service = null, CancellationToken? token = null)
        {
            var generator = new MaintenanceInvoiceReportGenerator(buildings, persistance, service ?? visits, new TLicenca { Nome = "Gestão Lda" }, token);
            generator.ReportStarted += (sender, e) => events.Add("started");
            generator.ReportEnded += (sender, e) => events.Add("ended");
            // Records the message, so the event list shows why a run was cancelled.
            generator.ReportCancelled += (sender, e) => events.Add(e.Message);
            return generator;
        }

        [Fact]
        public async Task SavesTheInvoicePdf()
        {
            Assert.True(await Generator().GenerateInvoice(null, start, end));
            string text = Encoding.Latin1.GetString(File.ReadAllBytes(Directory.GetFiles(persistance.Folder, "*.pdf").Single()));
            Assert.Contains("(Licença: Gestão Lda)", text);
            Assert.Contains("| Torneira | 2 | 5 | 20)", text);
            // One successful run is expected to raise started twice and then ended twice.
            Assert.Equal(new[] { "started", "started", "ended", "ended" }, events);
        }

        [Fact]
        public async Task CancelsWhenNothingQualifiesTheServiceFailsOrTheTokenIsCancelled()
        {
            // From 30 November to 9 December no intervention is validated, so the run cancels with
            // "No reports to process!" and returns false.
            Assert.False(await Generator().GenerateInvoice(null, end, end.AddDays(9)));
            Assert.False(await Generator(new FailingInterventionService()).GenerateInvoice(null, start, end));
            // A token cancelled up front is expected to end the run with ended, no cancelled
            // event, a false result and no PDF.
            Assert.False(await Generator(token: new CancellationToken(true)).GenerateInvoice(null, start, end));
            Assert.Equal(new[] { "started", "No reports to process!", "started", "service down", "started", "ended" }, events);
            Assert.Empty(Directory.GetFiles(persistance.Folder, "*.pdf"));
        }

        [Fact]
        public async Task InvoiceDataHasARowAMaterialAndTotalsPerBuilding()
        {
            var data = await Generator().GenerateInvoiceData(null, start, end);
            // One row per material, each carrying its intervention's material total; an
            // intervention without materials gives one row with a null name and a total of 0.
            Assert.Equal(new[] { (1, "Torneira", 20m), (1, "Vedante", 20m), (2, null, 0m), (3, null, 0m) },
                data.InvoiceReports.Select(x => (x.InterventionId, x.MaterialName, x.InterventionTotalMaterialPrice)));
            // Line breaks are expected to collapse pairwise in one pass: one blank line vanishes,
            // and two blank lines leave one.
            Assert.Equal(("a\r\nb", "c\r\n\r\nd"), (data.InvoiceReports[0].InterventionObservations, data.InvoiceReports[2].InterventionReportObservations));
            // Aurora: time 2 × 20 + 1 × 10 = 50, margin 0.5 × 20 + 1 × 10 = 20, materials 2 × 5 +
            // 1 × 10 = 20; Tejo has only intervention 3, 3 × 30 = 90.
            Assert.Equal(new[] { ("Aurora", 50m, 20m, 20m), ("Tejo", 90m, 0m, 0m) },
                data.InvoiceReportSummaries.Select(x => (x.CommonholdName, x.TotalTimeDeclared, x.TotalTimeMargin, x.TotalMaterial)));
        }

        private class FailingInterventionService : IInterventionService
        {
            /// <summary>
            /// Throws on call rather than returning a faulted task; the test expects its message as
            /// the cancel reason.
            /// </summary>
            public Task<IEnumerable<Intervention>> FindAsync(DateTime start, DateTime end) => throw new InvalidOperationException("service down");
            public Task<InterventionInvoiceEntityModel> GetInvoiceAsync(int interventionId) => null;
        }
    }
}
