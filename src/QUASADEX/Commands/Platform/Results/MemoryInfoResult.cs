/*
 * Memory information result with one long field, rendered by the converter registered under
 * LogItemToHtmlConverter.
 */
using Common; using Common.Logging; using System; using System.Collections.Generic; using System.IO; using System.Text; using System.Linq; using System.Security.Cryptography; using System.Threading; using System.Diagnostics; using QUASADEX.Attributes;

namespace QUASADEX.Commands.Platform.Results
{
    [HtmlConverter("LogItemToHtmlConverter")]

    public class MemoryInfoResult 
    {
        public long GCTotalMemory;
    }
}
