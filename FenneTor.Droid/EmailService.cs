/*
 * Registered with DependencyService, this opens a mailto URI on the device with the subject and
 * body escaped and nulls sent as empty text.
 */
using System;
using FenneTor;
using Xamarin.Forms;

[assembly: Dependency(typeof(EmailService))]
public class EmailService : IEmailService
{
    [Obsolete]
    public void ComposeMail(string recipient, string subject, string messagebody = null, Action<bool> completed = null)
    {
        Device.OpenUri(new Uri($"mailto:{recipient}?subject={Uri.EscapeDataString(subject ?? string.Empty)}&body={Uri.EscapeDataString(messagebody ?? string.Empty)}"));
    }
}
