using Security.Interfaces.Catalogs;
using System;
using System.Collections.Generic;

namespace Security.Interfaces
{
    /// <summary>
    /// Interface for accesing an Catalogstore.<br/>
    /// A Catalog is similar to a database, in that records containing public key material and easy access attributes are stored in the catalog.
    /// <para>
    /// The operations supported on the catalog are read, update, delete and commit.
    /// </para>
    /// <para>
    /// Update and delete identify a record by keyid.
    /// Update will result in a record being added to the catalog if it doesn't exists or replaced in the catalog if that's already there.
    /// </para>
    /// <para>
    /// The changes are not committed to the catalog that are acutaly stored without the commit operation.
    /// If the content of the catalog is not modified it will not be accessed by the commit operation.
    /// </para>
    /// </summary>
    public interface ICatalog
    {
        /// <summary>
        /// Returns the complete list of catalogrecords from the catalog.
        /// </summary>
        /// <returns>Returns the complete list of catalogrecords in the catalog</returns>
        IEnumerable<CatalogKeyRecord> Read();

        /// <summary>
        /// Updates the record in the catalog with same keyid as the record given.
        /// <para>
        /// Takes no action if the content of the record is the same as the record in the catalog.
        /// </para>
        /// </summary>
        /// <param name="record"></param>
        void Update(CatalogKeyRecord record);

        /// <summary>
        /// Deletes the record from the catalog with the same keyid as the given keyid.
        /// <para>
        /// Takes no action if no record exists for the keyid.
        /// </para>
        /// </summary>
        /// <param name="keyid"></param>
        void Delete(Byte[] keyid);

        /// <summary>
        /// Stores any modifications done to the catalog by saving the catalog to the physical location it originates.
        /// <para>
        /// If the content is not modified, no physical or logical access shall occur. 
        /// </para>
        /// </summary>
        void Commit();
    } // ICatalog
}
