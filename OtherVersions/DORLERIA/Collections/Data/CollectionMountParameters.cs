/*
 * Carries the options for mounting one collection: the security context, the repository list, the
 * mount path, storage settings and visibility flags. Callers fill the public fields directly or
 * chain WithRepository, and Clone copies all of them at once.
 */
using Common;
using System;
using Security.Context;
using System.Collections.Generic;

namespace DORLERIA.Collections.Data 
{ 
    public class CollectionMountParameters
    {
        [ObjectDebugCompact]
        public ISecurityContext Security;
        public List<String> Repositories;
        public String MountPath;
        public bool CreateIf;
        public String ConnectionString;
        public String ContainerFile;
        public bool IsHidden;
        public bool IsPersistent;
        public bool IsDefaultDocument;
        public bool IsDefaultApplication;
        public bool IsReadOnly;
        public bool DisableAggregation;

        public CollectionMountParameters()
        { 
        }

        /// <summary>
        /// The given name is stored as MountPath; every other field keeps its default.
        /// </summary>
        public CollectionMountParameters(String filename)
        {
            this.MountPath = filename;
        }

        /// <summary>
        /// Shallow copy: the clone shares the same Repositories list and security context object,
        /// so WithRepository on either one adds to both.
        /// </summary>
        public CollectionMountParameters Clone() => (CollectionMountParameters) this.MemberwiseClone();

        public CollectionMountParameters WithRepository(String uri)
        {
            // Creates the list on first use, so a default-constructed instance can be chained
            // without setup.
            this.Repositories = this.Repositories ?? new List<string>();
            this.Repositories.Add(uri);
            return this;
        }
    }
}
