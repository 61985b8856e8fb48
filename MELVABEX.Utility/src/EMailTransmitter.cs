/*
 * Builds one mail message from a sender, receivers, subject, body and file attachments, then gives
 * it to a new SMTP client on each send, either blocking or asynchronous. The message, the password
 * and the host are shared state. Each send reads Password and SmtpHost when it runs, so set them
 * first. The sender's address is also the SMTP user name.
 */
using System;
using System.Net.Mail;
using System.Net.Mime;

namespace MELVABEX.Utility
{
    public class EMailTransmitter : IEmailTransmitterBase, IEmailTransmitter
    {
        private MailMessage _MailMessage;
        private SmtpClient _SmtpClient;
        private string _Password;
        private string _smtpHost;

        /// <summary>
        /// from is the sender; its address is also the SMTP user name.
        /// </summary>
        public EMailTransmitter(string from)
        {
            _MailMessage = new MailMessage();
            _MailMessage.From = new MailAddress(from);
        }

        public string Body
        {
            get { return _MailMessage.Body; }
            set { _MailMessage.Body = value; }
        }

        public string Title
        {
            get { return _MailMessage.Subject; }
            set { _MailMessage.Subject = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public string SmtpHost
        {
            get { return _smtpHost; }
            set { _smtpHost = value; }
        }
        
        public void AddReceiver(string to)
        {
            MailAddress mailAddress = new MailAddress(to);
            // An address that is already listed is not added again, so adding the same receiver
            // twice leaves one entry.
            if (!_MailMessage.To.Contains(mailAddress))
                _MailMessage.To.Add(to);
        }
        
        public void RemoveReceiver(string to)
        {
            MailAddress mailAddress = new MailAddress(to);
            if (_MailMessage.To.Contains(mailAddress))
                _MailMessage.To.Remove(mailAddress);
        }

        public void AddAttachments(string path)
        {
            // Null, empty or whitespace-only input adds nothing.
            if (string.IsNullOrEmpty(path) || path.Trim() == "")
            {
                return;
            }
            // The input is a comma-separated list of file paths. Pieces are not trimmed, so
            // "a.txt, b.txt" uses " b.txt" with its leading space.
            string[] ary = path.Split(',');
            for (int i = 0; i < ary.Length; i++)
            {
                Attachment objAtt = new Attachment(ary[i], MediaTypeNames.Application.Octet);
                ContentDisposition objCD = objAtt.ContentDisposition;
                // Copies the file's creation, write and access times into the attachment's
                // content-disposition header.
                objCD.CreationDate = System.IO.File.GetCreationTime(ary[i]);
                objCD.ModificationDate = System.IO.File.GetLastWriteTime(ary[i]);
                objCD.ReadDate = System.IO.File.GetLastAccessTime(ary[i]);
                _MailMessage.Attachments.Add(objAtt);
            }
        }
        
        public void RemoveAttachments(string path)
        {
            string[] ary = path.Split(',');
            for (int i = 0; i < ary.Length; i++)
            {
                // Matches attachments by full path, ignoring case, against the FileStream behind
                // each one. Attachments whose content stream is not a FileStream are never
                // matched.
                string fullPath = System.IO.Path.GetFullPath(ary[i]);
                for (int j = 0; j < _MailMessage.Attachments.Count; j++)
                {
                    Attachment objAtt = _MailMessage.Attachments[j];
                    System.IO.FileStream fs = objAtt.ContentStream as System.IO.FileStream;
                    if (fs != null && string.Equals(System.IO.Path.GetFullPath(fs.Name), fullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        // Because of the break, only the first matching attachment is removed and
                        // disposed for each path. A file attached twice loses one copy per call.
                        _MailMessage.Attachments.RemoveAt(j);
                        objAtt.Dispose();
                        break;
                    }
                }
            }
        }
        
        public void SendAsync(SendCompletedEventHandler CompletedMethod)
        {
            if (_MailMessage != null)
            {
                _SmtpClient = new SmtpClient();
                _SmtpClient.Credentials = new System.Net.NetworkCredential(_MailMessage.From.Address, _Password);
                _SmtpClient.Host = _smtpHost;
                _SmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                _SmtpClient.SendCompleted += new SendCompletedEventHandler(CompletedMethod);
                // Passes the message as the user token, so the completion handler gets it back in
                // UserState. Each call builds a new client and attaches CompletedMethod only to
                // that client.
                _SmtpClient.SendAsync(_MailMessage, _MailMessage);
            }
        }

        public void Send()
        {
            if (_MailMessage != null)
            {
                _SmtpClient = new SmtpClient();
                _SmtpClient.Credentials = new System.Net.NetworkCredential(_MailMessage.From.Address, _Password);
                _SmtpClient.Host = _smtpHost;
                // Send sets port 25, while SendAsync leaves the client's default port.
                _SmtpClient.Port = 25;
                _SmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                _SmtpClient.Send(_MailMessage);
            }
        }
    }
}
