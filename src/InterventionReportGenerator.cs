/*
 * Builds the intervention report's parameters from an InterventionReport, renders its contacts to
 * a PDF through the base class and mails that PDF to the technician. MaintenanceDocumentType is a
 * closed set of named document kinds. Its Name is used as the report definition name and the
 * attachment file name, and its Description is used in progress events. Failures are logged and
 * rethrown, so the caller handles them.
 */
using VELTADEX.DAL;
using VELTADEX.Reports.DTO;
using VELTADEX.Reports.Generators;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Reporting.WinForms;
using System;

namespace VELTADEX.Maintenance.Reports
{
    public class InterventionReportGenerator : ReportGeneratorBase
    {
        /// <summary>
        /// The optional token goes straight to the base class; this generator never reads it.
        /// </summary>
        public InterventionReportGenerator(IPersistanceHandler persistanceHandler, CancellationToken? token = null) : base(persistanceHandler, token)
        {
        }

        protected override TLicenca GetLicenca()
        {
            return null;
        }

        /// <summary>
        /// Any failure while rendering or mailing is logged and thrown to the caller.
        /// </summary>
        public void GenerateIntervention(InterventionReport intervention, string technicianEmail)
        {
            var doc = MaintenanceDocumentType.Intervention;

            try
            {
                // Report parameters are all strings, so the date, the id and the boolean are
                // formatted here before they reach the report.
                var reportParams = new List<ReportParameter>
                {
                    new ReportParameter("Id", intervention.Id.ToString()),
                    new ReportParameter("Commonhold", intervention.Commonhold),
                    new ReportParameter("CreatedOn", intervention.CreatedOn.ToShortDateString()),
                    new ReportParameter("Priority", intervention.Priority),
                    new ReportParameter("Status", intervention.Status),
                    new ReportParameter("Technician", intervention.Technician),
                    new ReportParameter("InitialObservations", intervention.InitialObservations),
                    new ReportParameter("FullSweep", !intervention.FullSweep ? "Não" : "Sim"),
                    new ReportParameter("CreatedBy", intervention.CreatedBy)
                };

                // Only the contacts list feeds the report as data; the other two data source slots
                // are null, so all three type arguments are the same row type.
                var bytes = GeneratePDF<InterventionContactReport, InterventionContactReport, InterventionContactReport>(doc.ToString(), ReportFormat.Pdf, intervention.Contacts, null, null, reportParams);
                // The PDF is attached under the document name, so the file is "Intervention.pdf".
                // The recipient list holds only technicianEmail, and the subject and body include
                // the commonhold and technician names.
                PersistanceHandler.SendMail(doc.ToString(), null, new Dictionary<string, byte[]>() { { $"{doc}.pdf", bytes } }, intervention.Technician, intervention.Commonhold, DateTime.MinValue, new List<string>() { technicianEmail }, 
                    "Novo pedido de manutenção (" + intervention.Commonhold + ")", "Exmo(a) Sr.(a) " + intervention.Technician + "," 
                    + System.Environment.NewLine + System.Environment.NewLine + "Junto enviamos o pedido de manutenção."
                    + System.Environment.NewLine + System.Environment.NewLine + "Sollatia Lda");
            }
            catch (Exception ex)
            {
                log.Error(ex, "InterventionReportGenerator GenerateIntervention");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }

    /// <summary>
    /// Works like an enum whose members also carry a display description. Instances are compared by
    /// reference, since neither == nor Equals is overridden.
    /// </summary>
    public sealed class MaintenanceDocumentType
    {
        public static readonly MaintenanceDocumentType None = new MaintenanceDocumentType(0, "None", "---");
        public static readonly MaintenanceDocumentType Intervention = new MaintenanceDocumentType(1, "Intervention", "Relatório de Intervenção Técnica");
        public static readonly MaintenanceDocumentType Invoice = new MaintenanceDocumentType(2, "Invoice", "Relatório de Faturação de Intervenções");

        /// <summary>
        /// Combining two kinds makes a new instance whose Name is the number as text and whose
        /// Description is empty. For example, Intervention | Invoice gives Value 3 and Name "3",
        /// which is none of the static members. A null operand yields None instead of throwing.
        /// </summary>
        public static MaintenanceDocumentType operator |(MaintenanceDocumentType lhs, MaintenanceDocumentType rhs)
        {
            if (lhs == null || rhs == null)
                return None;
            int or = lhs.Value | rhs.Value;
            return new MaintenanceDocumentType(or, or.ToString(), "");
        }
        /// <summary>
        /// Same as the | operator. For example, Intervention &amp; Invoice gives a new instance
        /// with Value 0 that is not the None instance itself.
        /// </summary>
        public static MaintenanceDocumentType operator &(MaintenanceDocumentType lhs, MaintenanceDocumentType rhs)
        {
            if (lhs == null || rhs == null)
                return None;
            int and = lhs.Value & rhs.Value;
            return new MaintenanceDocumentType(and, and.ToString(), "");
        }
        /// <summary>
        /// 1 maps back to Intervention and 2 to Invoice; every other value comes back as None.
        /// </summary>
        public static explicit operator MaintenanceDocumentType(int value)
        {
            if (value == Intervention.Value)
                return Intervention;
            else if (value == Invoice.Value)
                return Invoice;
            else
                return None;
        }
        /// <summary>
        /// A null argument throws a NullReferenceException.
        /// </summary>
        public static explicit operator int(MaintenanceDocumentType value)
        {
            return value.Value;
        }

        public int Value { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// The constructor is private, so new values come only from the static members and the |
        /// and &amp; operators.
        /// </summary>
        private MaintenanceDocumentType(int value, string key, string description)
        {
            Value = value;
            Name = key;
            Description = description;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
