/*
 * Extension helper that returns the identifier of the first manifest reference whose relation
 * equals the given string, or null when none matches.
 */
using System.Linq;
using Common;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;

namespace DORLERIA.Messages
{
    public static class DORLERIAMessageConverter
    {

        public static string GetReference(this IPublicationManifest manifest, string relation )
        {

            // The relation comparison uses string ==, so it is ordinal and case-sensitive.
            return manifest.References.Where(r => r.Relation == relation).
                                       Select(r => r.PublicationIdentifier).
                                       FirstOrDefault();

        }

    }
}
