/*
 * Picks one service endpoint for a remote repository entry. The endpoint list is resolved lazily
 * through an IRepositoryFinder from the parent's given locations, except for localhost hosts,
 * which get an empty list. The selected location is computed on first access, which forces that
 * resolution. It is the resolved endpoint sharing the longest leading prefix with a given
 * non-"cube:" location. Both results stay cached for the selector's lifetime.
 */
using DORLERIA.Repositories.Abstract;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace DORLERIA.Repositories
{
   using Common;

   class RepositorySelector
   {
      private readonly Lazy<string[]> _eplocations;
      private readonly Lazy<string> _selectedlocation;

      /// <summary>
      /// Contains a list of available endpoints are registered in QUASADEX.
      /// </summary>
      public string[] EndpointLocations => _eplocations.Value;

      private RemoteRepositoryEntry Parent { get; }

      /// <summary>
      /// Returns the location of the service endpoint selected.
      /// </summary>
      public string SelectedLocation => _selectedlocation.Value;

      public RepositorySelector(RemoteRepositoryEntry parent)
      {
         Parent = parent;

         _eplocations = new Lazy<string[]>(ValidateEndpointLocations);
         _selectedlocation = new Lazy<string>(ValidateSelectedLocation);
      }

      private bool Verbose => RepositoryEntry.Verbose;

      private string[] ValidateEndpointLocations()
      {
         string[] result;

         if (!RepositoryManager.IsLocalHost(Parent.HostName))
         {
            result = ObjectFactory.CreateInstance<IRepositoryFinder>().WithLocations(Parent.GivenLocations).Resolve(Parent.Location);
         }
         else
            result = new string[0];

         return result;
      }


      private string ValidateSelectedLocation()
      {
         string result;

         // The "cube:" locations are left out of prefix matching but still reach the finder above.
         var locations = Parent.GivenLocations.Where(e => !e.StartsWith("cube:")).ToArray();

         result = SelectLocation(EndpointLocations, locations);

         if (Verbose) Log.Create(LogSeverity.Information).WithHeader("M5165-05: DORLERIA repository " + Parent.Location.Quote() + " (" + EndpointLocations.Length + ", " + locations.Length + "), selected " + result.Quote() + ":").WithFormattedData(EndpointLocations).Submit();

         return result;
      }

      private string SelectLocation(string[] locations, string[] givenlocations)
      {
         string result;

         // With no given locations the first resolved endpoint wins, or null when none resolved;
         // with no resolved endpoints the first given location is used as is.
         if (!givenlocations.Any()) result = locations.FirstOrDefault();
         else if (!locations.Any()) result = givenlocations.FirstOrDefault();
         else
         {
            int cl, ml = 0;

            result = null;

            foreach (var suggestion in locations)
               foreach (var specification in givenlocations)
               {
                  cl = MatchPrefixLength(suggestion, specification);
                  if (ml < cl)
                  {
                     result = suggestion;
                     ml = cl;
                  }
               }

            // Falls back to the first endpoint when none shares even a leading character.
            if (result == null)
               result = locations.FirstOrDefault();
         }

         return result;
      }

      private static int MatchPrefixLength(string value, string prefix)
      {
         if (value == null || prefix == null) return 0;

         int length = Math.Min(value.Length, prefix.Length), i = 0;
         while (i < length && value[i] == prefix[i])
            i++;

         return i;
      }
   }
}
