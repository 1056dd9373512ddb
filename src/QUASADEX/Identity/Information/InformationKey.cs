/*
 * Identifies a piece of information by its stereotype type, an optional service type and an
 * optional instance string, with value equality on all three.
 */
using QUASADEX.StereoTypes;
using System;
using System.Linq;

namespace QUASADEX.Identity.Information
{
    public class InformationKey
    {
        public InformationKey(Type infotype, Type service, string instance)
        {
            Class = infotype ?? throw new System.ArgumentNullException();
            Service = service;
            Instance = instance;
        }

        /// <summary>
        /// Uses the identifier's runtime type, with no service or instance.
        /// </summary>
        public InformationKey(InformationStereoType identifier):this(identifier.GetType(),default,default)
        {
        }

        public System.Type Class { get; }
        public System.Type Service { get; }
        public string Instance { get; }
        /// <summary>
        /// Null parts are dropped, giving for example PI(SettingsInformation).
        /// </summary>
        public override string ToString() => $"PI({string.Join(", ", new[] { Class.Name, Service?.Name, Instance }.OfType<string>())})";

        public override bool Equals(object obj)
        {
            InformationKey ik;
            if((ik=obj as InformationKey) != null)
            {
                return Class==ik.Class&&Service==ik.Service&&Instance==ik.Instance;
            }
            return false;
        }
        /// <summary>
        /// Instance is not hashed. Equal keys still hash alike, because Equals also requires equal
        /// Class and Service.
        /// </summary>
        public override int GetHashCode() => Class.GetHashCode() + (Service?.GetHashCode() ?? 1);
    }
}
