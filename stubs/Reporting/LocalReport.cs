// Stand-in for the ReportViewer local report engine (Microsoft.Reporting.WinForms): it reads the
// report definition's parameters and data sets and writes them as plain lines into a PDF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class LocalReport
    {
        private readonly List<ReportParameter> parameters = new List<ReportParameter>();

        public string ReportPath { get; set; }
        public List<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        public void SetParameters(IEnumerable<ReportParameter> values)
        {
            parameters.AddRange(values);
        }

        public byte[] Render(string format)
        {
            // Only PDF renders in this stub, unlike ReportViewer, whose LocalReport.Render also
            // takes formats such as Excel, Word and Image.
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only PDF is rendered: " + format);
            XElement report = XDocument.Load(ReportPath).Root;
            XNamespace ns = report.Name.Namespace;
            var declared = report.Descendants(ns + "ReportParameter").ToDictionary(x => (string)x.Attribute("Name"), x => (string)x.Element(ns + "Prompt"));
            var lines = new List<string>();
            ReportParameter unknown = parameters.FirstOrDefault(x => !declared.ContainsKey(x.Name));
            if (unknown != null)
                throw new ArgumentException($"The report parameter '{unknown.Name}' is not declared.");
            foreach (var parameter in declared)
                lines.Add($"{parameter.Value ?? parameter.Key}: {parameters.LastOrDefault(x => x.Name == parameter.Key)?.Value}");
            foreach (ReportDataSource source in DataSources)
            {
                XElement dataSet = report.Descendants(ns + "DataSet").FirstOrDefault(x => (string)x.Attribute("Name") == source.Name)
                    ?? throw new ArgumentException($"The data set '{source.Name}' is not declared.");
                var fields = dataSet.Descendants(ns + "DataField").Select(x => x.Value).ToList();
                lines.Add(source.Name);
                foreach (object row in (IEnumerable)source.Value)
                    lines.Add(string.Join(" | ", fields.Select(x => string.Format(CultureInfo.InvariantCulture, "{0}", row.GetType().GetProperty(x)?.GetValue(row)))));
            }
            // The output is just these parameter and data lines as plain text, unlike
            // ReportViewer, which lays out the definition's report body.
            return Pdf.Write(lines.SelectMany(x => x.Replace("\r", "").Split('\n')).ToList());
        }
    }
}
