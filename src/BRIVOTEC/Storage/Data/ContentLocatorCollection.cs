using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Abstract;
using System.Collections.Generic;
using BRIVOTEC.Storage.Serialization;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Storage.Data
{
    /// <summary>
    /// A collection of locators may be redundant or highly available
    /// or nested hierarchical.
    /// </summary>
    public class ContentLocatorCollection : IContentLocator
    {
        public List<IContentLocator> Elements;
    }
}
