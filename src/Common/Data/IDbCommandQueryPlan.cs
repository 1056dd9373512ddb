namespace Common.Data
{
  /// <summary>
  /// Specifies a request for an SQL query execution plan during command execution.
  /// </summary>
  /// <remarks>
  /// This interface for the MS SQL Server database.
  /// </remarks>
  public interface IDbCommandQueryPlan
  {
    bool EnableQueryPlan { get; set; }

    string QueryPlanContentType { get; }

    string ReadQueryPlan();
  }
}
