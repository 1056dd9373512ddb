/*
 * Pairs an algorithm name with raw key bytes; neither field is validated.
 */
namespace DORLERIA.Security.Data
{
    public class CryptogramContent
    {
        public string           Algorithm;
        public byte[]           KeyMaterial;
    }
}
