/*
 * Checks message parameters: null parameters throw ArgumentNullException, and a missing sender or
 * sender address throws ArgumentException. Otherwise the same object is returned.
 */
namespace Communication.Client.SMTP.Implementation
{
    using System;

    public abstract class SmtpClient06Validation : SmtpClient04Parameters
    {
        protected SmtpMessageParameters ValidateMessageParameters(SmtpMessageParameters parameters){
            parameters = parameters ??throw new ArgumentNullException(); 
            if (parameters.Sender == null||parameters.Sender.Address==null) throw new ArgumentException("E2204-27: SMTP client sender address required."); 
            return parameters;
        }
    }

}
