namespace Security.Interfaces
{
    /// <summary>
    /// Marks a symmetric key whose protected streams carry neither IV nor tag.
    /// </summary>
    public interface ISymmetricKeyWithNoIVATAG
    {
    }
}
