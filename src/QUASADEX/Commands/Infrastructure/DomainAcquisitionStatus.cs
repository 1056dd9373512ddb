/*
 * Holds the state of a domain acquisition as plain public fields: the domain specifier, an
 * automatic flag, name-value parameters, a manifest, object state, a template and proposed storage
 * strings.
 */
using Common;

using QUASADEX.Attributes; 
using Language = QUASADEX.Language;
using QUASADEX.Interfaces;    

namespace QUASADEX.Commands.Infrastructure
{
    public class DomainAcquisitionStatus 
    {
        public QUASADEX.Commands.Identity.DomainSpecifier Specifier;
        public bool IsAutomatic;
        public QUASADEX.Language.Syntax.NameValueDictionarySyntax Parameters;
        public object Manifest;
        public ObjectState State;
        public string Template;
        public string[] StorageProposals;
    }
}
