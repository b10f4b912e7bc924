using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Xml.Serialization;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorWeb.Services.Email
{
    /// <summary>
    /// The Email element of the deploy config: the SMTP server the program's notices go through.
    /// </summary>
    public class EmailConfig
    {
        [XmlAttribute] public string SmtpServer { get; set; }
        [XmlAttribute] public int SmtpPort { get; set; } = 25;
        [XmlAttribute] public bool EnableSsl { get; set; }
        [XmlAttribute] public string Username { get; set; }
        [XmlAttribute] public string Password { get; set; }
        [XmlAttribute] public string From { get; set; }
        [XmlAttribute] public string To { get; set; }
    }

    /// <summary>
    /// Sends the program's notices (startup, stopping, errors) by SMTP. With no SMTP server set it
    /// logs and sends nothing. A failure to send is logged, never thrown.
    /// </summary>
    public class EmailService
    {
        private readonly EmailConfig _cfg;
        private readonly ILogger _logger;

        public EmailService(EmailConfig cfg, ILogger logger)
        {
            _cfg = cfg ?? new EmailConfig();
            _logger = logger;
        }

        public void Send(string subject, string body, bool isHtml)
        {
            Task.Run(() => SendBlocking(subject, body, isHtml));
        }

        public void SendBlocking(string subject, string body, bool isHtml)
        {
            if (string.IsNullOrEmpty(_cfg.SmtpServer))
            {
                _logger.Info(this, $"No SMTP server set: email '{subject}' not sent.");
                return;
            }
            try
            {
                using (var client = new SmtpClient(_cfg.SmtpServer, _cfg.SmtpPort) { EnableSsl = _cfg.EnableSsl })
                using (var message = new MailMessage(_cfg.From, _cfg.To, subject, body) { IsBodyHtml = isHtml })
                {
                    if (!string.IsNullOrEmpty(_cfg.Username))
                    {
                        client.Credentials = new NetworkCredential(_cfg.Username, _cfg.Password);
                    }
                    client.Send(message);
                }
                _logger.Info(this, $"Email '{subject}' sent to {_cfg.To}.");
            }
            catch (Exception ex)
            {
                _logger.Error(this, ex, $"Error sending email '{subject}' through {_cfg.SmtpServer}.");
            }
        }
    }
}
