/*
 * Service control command and its results. The grammar takes an action label, then a comma list of
 * service names via AddServiceName, plus FORMAT and TIMEOUT labels. Each ServiceControlResult
 * holds one service's name, state, status information and any errors; the collection exposes its
 * Results list as records.
 */
using QUASADEX.Commands.Platform.Parameters;
using Common;
using System.Collections.Generic;
using QUASADEX.Commands.Platform;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Platform.Services
{
    [SyntaxSpecification(@"
        Name = LabelSyntax . AddServiceName($) . ;

        LabelSyntax . Action = $ . 
        Name { ',' Name }
        {
            FORMAT LabelSyntax . Format = $ .
        |
            TIMEOUT LabelSyntax . Timeout = $ .
        }
    ")]
    [CommandSelectionPriority(1)] 
    public class ServiceControlCommand : PlatformCommand, ICommandWithResult
    {
        #region - - - - - Repeatable syntax match - - - - - 

        private void AddServiceName(object argument)
        {
            ServiceNames.Add(argument);
        }

        public List<object> ServiceNames = new List<object>();

        public object Action; // Identifier
        public object Format;
        public object Timeout;

        #endregion
    }

    [HtmlConverter("ServiceInstallToHtmlConverter")]
    public class ServiceControlResult
    {
        public ServiceControlResult WithError(object error) // Only for testing
        {
            // Errors stays null until the first error; each call appends and returns this for
            // chaining.
            Errors = Errors ?? new List<object>();

            Errors.Add(error);

            return this;
        }

        public string ServiceName;
        public ObjectState State;
        public List<object> Errors;
        public ServiceStatusInformation Information;
    }

    public class ServiceControlResultCollection : RecordSource<ServiceControlResult>
    {
        /// <summary>
        /// Results has no initializer, so GetRecords returns null until it is assigned.
        /// </summary>
        public List<ServiceControlResult> Results;

        public override IEnumerable<object> GetRecords()
        {
            return Results;
        }
    }
}
