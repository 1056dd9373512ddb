/*
 * Lets a key store be given its label as a string.
 */
namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreInitializeLabel
    {
        void SetLabel(string label);
    } // IKeyStoreInitializeLabel
}
