/*
 * Pairs a content type string with an untyped content object.
 */
namespace Common.Logging {
    internal class ArchivedLogContent : ILogMessageContent {
        public string ContentType {
            get; set;
        }
        public object Content {
            get; set;
        }
    }
}
