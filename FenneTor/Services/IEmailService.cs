/*
 * Platform mail composer; body text and completion callback are optional.
 */
using System;

namespace FenneTor
{
    public interface IEmailService
    {
        void ComposeMail(string recipient, string subject, string messagebody = null, Action<bool> completed = null);
    }
}
