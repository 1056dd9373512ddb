namespace SQL2DB.BlockDevices.Abstract;

/// <summary>
/// Container states in which the physical file is open.
/// </summary>
public interface IContainerOpen
{
}

/// <summary>
/// Container states from which consolidation may start.
/// </summary>
public interface ICanConsolidate
{
}

/// <summary>
/// Container states in which protection may be changed.
/// </summary>
public interface ICanProtect
{
}
