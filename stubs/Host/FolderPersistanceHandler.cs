// Stand-in for the calling program's persistence handler: PDFs are saved in a folder, and mails
// are sent through SmtpClient into its mail/ pickup folder, one .eml a mail, with no mail server.
using VELTADEX.DAL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace VELTADEX.Host
{
    public class FolderPersistanceHandler : IPersistanceHandler
    {
        public FolderPersistanceHandler(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(MailFolder);
        }

        public string Folder { get; private set; }
        public string MailFolder => Path.Combine(Folder, "mail");

        public void SavePDF(string documentType, object key, byte[] bytes, string fileLabel)
        {
            File.WriteAllBytes(Path.Combine(Folder, $"{documentType}_{fileLabel}.pdf"), bytes);
        }

        public void SendMail(string documentType, object key, Dictionary<string, byte[]> attachments, string recipientName, string commonhold, DateTime date, List<string> to, string subject, string body)
        {
            using var message = new MailMessage { From = new MailAddress("relatorios@localhost"), Subject = subject, Body = body };
            to.ForEach(x => message.To.Add(new MailAddress(x, recipientName)));
            foreach (var attachment in attachments)
                message.Attachments.Add(new Attachment(new MemoryStream(attachment.Value), attachment.Key));
            using var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = MailFolder };
            client.Send(message);
        }
    }
}
