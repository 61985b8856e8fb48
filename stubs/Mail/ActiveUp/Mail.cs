// Stands in for MailSystem.NET's ActiveUp.Net.Mail (not served by NuGet): the POP3 and IMAP clients
// and the parsed message, with only the members ToolsController.MailReceive.cs calls. The work is handed on
// to MailKit; message numbers are 1-based as in ActiveUp.
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;

namespace ActiveUp.Net.Mail
{
    public class Address
    {
        public string Email { get; set; }
        public string Name { get; set; }
    }

    public class AddressCollection : List<Address>
    {
    }

    public class Header
    {
        public string MessageId { get; set; }
    }

    public class MimeBody
    {
        public string Text { get; set; }
    }

    public class Message
    {
        public Message(MimeMessage mime, bool seen)
        {
            Header = new Header { MessageId = mime.MessageId };
            To = new AddressCollection();
            To.AddRange(mime.To.Mailboxes.Select(m => new Address { Email = m.Address, Name = m.Name }));
            Subject = mime.Subject;
            Date = mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : mime.Date.LocalDateTime;
            BodyHtml = new MimeBody { Text = mime.HtmlBody ?? "" };
            BodyText = new MimeBody { Text = mime.TextBody ?? "" };
            IsSeen = seen;
        }

        public Header Header { get; private set; }
        public AddressCollection To { get; private set; }
        public string Subject { get; private set; }
        public DateTime Date { get; private set; }
        public MimeBody BodyHtml { get; private set; }
        public MimeBody BodyText { get; private set; }
        public bool IsSeen { get; private set; }
    }

    public class Pop3Client
    {
        private readonly MailKit.Net.Pop3.Pop3Client _client = new MailKit.Net.Pop3.Pop3Client();

        public string Connect(string host, int port, string user, string password)
        {
            return Open(host, port, SecureSocketOptions.None, user, password);
        }

        public string ConnectSsl(string host, int port, string user, string password)
        {
            return Open(host, port, SecureSocketOptions.SslOnConnect, user, password);
        }

        private string Open(string host, int port, SecureSocketOptions options, string user, string password)
        {
            _client.Connect(host, port, options);
            _client.Authenticate(user, password);
            return "+OK";
        }

        public int GetMessageCount()
        {
            return _client.Count;
        }

        public Message RetrMessageObject(int index)
        {
            return new Message(_client.GetMessage(index - 1), false);
        }

        public string Disconnect()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
            return "+OK";
        }
    }

    public class Imap4Client
    {
        private readonly ImapClient _client = new ImapClient();

        public string Connect(string host, int port)
        {
            _client.Connect(host, port, SecureSocketOptions.None);
            return "OK";
        }

        public string ConnectSsl(string host, int port)
        {
            _client.Connect(host, port, SecureSocketOptions.SslOnConnect);
            return "OK";
        }

        public string Login(string user, string password)
        {
            _client.Authenticate(user, password);
            return "OK";
        }

        public Mailbox SelectMailbox(string name)
        {
            var folder = string.Equals(name, "INBOX", StringComparison.OrdinalIgnoreCase) ? _client.Inbox : _client.GetFolder(name);
            folder.Open(FolderAccess.ReadOnly);
            return new Mailbox(folder);
        }

        public string Disconnect()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
            return "OK";
        }
    }

    public class Mailbox
    {
        public Mailbox(IMailFolder folder)
        {
            Fetch = new Fetch(folder);
        }

        public int MessageCount
        {
            get { return Fetch.Folder.Count; }
        }

        public Fetch Fetch { get; private set; }
    }

    public class Fetch
    {
        public Fetch(IMailFolder folder)
        {
            Folder = folder;
        }

        internal IMailFolder Folder { get; private set; }

        public Message MessageObject(int index)
        {
            var summary = Folder.Fetch(new[] { index - 1 }, MessageSummaryItems.Flags).FirstOrDefault();
            var seen = summary != null && summary.Flags.HasValue && summary.Flags.Value.HasFlag(MessageFlags.Seen);
            return new Message(Folder.GetMessage(index - 1), seen);
        }
    }
}
