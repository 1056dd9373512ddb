using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using CUBE4744.Monitoring;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DRATAVELHostProgram.Tests.CUBE4744;

public class ContingentViewerTests
{
    private class Request : HttpRequestBase
    {
        private readonly Stream _input;
        public Request(string body) { _input = new MemoryStream(Encoding.UTF8.GetBytes(body)); }
        public override string HttpMethod => "POST";
        public override Stream InputStream => _input;
        public override string Path => "/viewer";
    }

    private class Response : HttpResponseBase
    {
        public override string ContentType { get; set; }
        public override Stream OutputStream { get; } = new MemoryStream();
    }

    private class Context : HttpContextBase
    {
        private readonly Request _request;
        private readonly Response _response = new Response();
        public Context(string body) { _request = new Request(body); }
        public override HttpRequestBase Request => _request;
        public override HttpResponseBase Response => _response;
    }

    [Fact]
    public void ListingAnswersWithTheColumnsOfItsRecordsAheadOfThem()
    {
        var handler = new ContingentViewerWebHandler();
        var context = new Context("{ \"$type\": \"CUBE4744.Monitoring.Data.ViewerRequest\", \"Action\": \"contingent-listing\" }");

        handler.EndProcessRequest(handler.BeginProcessRequest(context, null, null));

        Assert.Equal("application/json", context.Response.ContentType);
        var result = JObject.Parse(Encoding.UTF8.GetString(((MemoryStream)context.Response.OutputStream).ToArray()));
        Assert.Equal(0, (int)result["Status"]);
        var descriptor = result["Items"][0];
        Assert.Equal("ContingentStatusResult", (string)descriptor["RecordType"]);
        var columns = (JArray)descriptor["Columns"];
        Assert.Equal(new[] { "Actions", "ContingentName", "DisplayName", "IsSimulator", "IsRunning", "IsConnected" }, columns.Select(c => (string)c["Name"]));
        Assert.Equal("{CV.R.ActionsColumn.Label}", (string)columns[0]["Label"]);
        Assert.Equal("ContingentLink", (string)columns[1]["Link"]);
        Assert.False((bool)columns[3]["Visible"]);
        Assert.Contains("ContingentStatusCollection", (string)result["Items"][1]["$type"]);
    }
}
