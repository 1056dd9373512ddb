/*
 * Filter that keeps binary-kind changes whose name does not start with an underscore.
 */
namespace QUASADEX.Comparers {
    using System;
    using System.Linq.Expressions;
    using DORLERIA.Changes;

    public static class ChangeSetFilterFactory {
        public static bool MailAttachments(Change change) 
            => change.Kind == Template.Binary 
            && !change.Name.StartsWith("_");
    }
}
