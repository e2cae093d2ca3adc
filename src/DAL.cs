using System;
using System.Collections.Generic;

namespace VELTADEX.DAL
{
    /// <summary>
    /// Where the reports go; the calling program hands it in.
    /// </summary>
    public interface IPersistanceHandler
    {
        void SavePDF(string documentType, object key, byte[] bytes, string fileLabel);
        void SendMail(string documentType, object key, Dictionary<string, byte[]> attachments, string recipientName, string commonhold, DateTime date, List<string> to, string subject, string body);
    }

    public class TLicenca
    {
        /// <summary>
        /// The licence holder's name, shown on the reports.
        /// </summary>
        public string Nome { get; set; }
    }
}
