/*
 * Base for report generators: it keeps the persistence handler and a cancellation token, lets
 * derived classes raise started, ended and cancelled events through the On methods, and renders
 * RDLC definitions to bytes with GeneratePDF, which asks the derived class for the licence on
 * every call.
 */
using VELTADEX.DAL;
using Microsoft.Reporting.WinForms;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace VELTADEX.Reports.Generators
{
    /// <summary>
    /// The member name upper-cased is the render format string, so Pdf becomes "PDF".
    /// </summary>
    public enum ReportFormat
    {
        Pdf
    }

    public class GeraReportEventArgs : EventArgs
    {
        public GeraReportEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    public class GeraReportMessageEventArgs : GeraReportEventArgs
    {
        public GeraReportMessageEventArgs(string message, string description) : base(description)
        {
            Message = message;
        }

        /// <summary>
        /// The reason for cancelling; the tests see an exception's message or "No reports to
        /// process!" here.
        /// </summary>
        public string Message { get; private set; }
    }

    public abstract class ReportGeneratorBase
    {
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();
        protected readonly CancellationToken _token;

        public event EventHandler<GeraReportEventArgs> ReportStarted;
        public event EventHandler<GeraReportEventArgs> ReportEnded;
        public event EventHandler<GeraReportMessageEventArgs> ReportCancelled;

        protected ReportGeneratorBase(IPersistanceHandler persistanceHandler, CancellationToken? token = null)
        {
            PersistanceHandler = persistanceHandler;
            // Without a token this is CancellationToken.None, which never reports cancellation, so
            // derived code can check it without a null test.
            _token = token ?? CancellationToken.None;
        }

        protected IPersistanceHandler PersistanceHandler { get; private set; }

        /// <summary>
        /// May return null; GeneratePDF then adds no Licenca parameter.
        /// </summary>
        protected abstract TLicenca GetLicenca();

        /// <summary>
        /// Loads Reports/reportName.rdlc beside this library, binds the non-null data sources as
        /// DataSet1..DataSet3, adds the licence holder as Licenca when there is a licence, and renders.
        /// </summary>
        protected byte[] GeneratePDF<T1, T2, T3>(string reportName, ReportFormat format, IEnumerable<T1> dataSet1, IEnumerable<T2> dataSet2, IEnumerable<T3> dataSet3, List<ReportParameter> parameters)
        {
            var report = new LocalReport { ReportPath = Path.Combine(Path.GetDirectoryName(typeof(ReportGeneratorBase).Assembly.Location), "Reports", reportName + ".rdlc") };
            // Names follow position, not count: with dataSet2 null and the other two set, the
            // sources are DataSet1 and DataSet3, with no DataSet2.
            object[] dataSets = { dataSet1, dataSet2, dataSet3 };
            for (int i = 0; i < dataSets.Length; i++)
                if (dataSets[i] != null)
                    report.DataSources.Add(new ReportDataSource("DataSet" + (i + 1), dataSets[i]));
            // A copy, so adding Licenca leaves the caller's list unchanged; parameters must not be
            // null, or this constructor throws.
            var reportParams = new List<ReportParameter>(parameters);
            TLicenca licenca = GetLicenca();
            if (licenca != null)
                reportParams.Add(new ReportParameter("Licenca", licenca.Nome));
            report.SetParameters(reportParams);
            return report.Render(format.ToString().ToUpperInvariant());
        }

        protected void OnReportStarted(GeraReportEventArgs e)
        {
            ReportStarted?.Invoke(this, e);
        }

        protected void OnReportEnded(GeraReportEventArgs e)
        {
            ReportEnded?.Invoke(this, e);
        }

        protected void OnReportCancelled(GeraReportMessageEventArgs e)
        {
            ReportCancelled?.Invoke(this, e);
        }
    }
}
