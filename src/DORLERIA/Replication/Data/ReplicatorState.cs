namespace DORLERIA.Replication.Data
{
  /// <summary>
  /// Message type that specifies the various states of the locally
  /// bound collection as represented in the replicator's agent.
  /// </summary>
  public enum ReplicatorState: int
  {
    Unspecified = 0, 
    Setup = 100, 
    Ready = 200, 
    Unavailable = 404, 
    Failed = 500, 
  }
}
// EOF
