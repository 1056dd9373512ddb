/*
 * Carries the name of a retention policy as one public field.
 */
namespace DORLERIA.Repositories.Data
{
  public class RepositoryRetentionParameters
  {
    public string PolicyName;
  }
}
