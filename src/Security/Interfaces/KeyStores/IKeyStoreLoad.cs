/*
 * Key-store operations on existing keys: opening by id, static label or argument, importing and
 * exporting, and deleting. It also covers saving under a label, querying or setting exportability,
 * checking persistence, and testing or removing labels.
 */
namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreLoad: IKeyStoreService
    {
        Key Open( byte[] keyid );
        Key OpenStatic( string label );
        Key LoadKey( object argument );

        Key Import( Key hkey );
        byte[] Export( Key key, object format );
        void Delete( Key key );
        void Save( Key key, string label );
        void SetExportable( Key key, bool exportable );
        bool IsExportable( Key key );
        bool IsPersisted( Key key );

        bool HasLabel( Key key, string label );
        void RemoveLabel( Key key, string label );
    }
}
