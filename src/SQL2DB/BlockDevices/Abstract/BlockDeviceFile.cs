using System.Threading;

namespace SQL2DB.BlockDevices.Abstract;

/// <summary>
/// A file of a block device container. Each file gets a process-wide handle number, by which the
/// engine library names it in its callbacks.
/// </summary>
public abstract class BlockDeviceFile
{
	private static int _handleseed;

	protected BlockDeviceFile(BlockDeviceContainer container, string name, int fileindex, DeviceKind character)
	{
		Container = container;
		Name = name;
		FileIndex = fileindex;
		Characteristic = character;
		HandleNumber = Interlocked.Increment(ref _handleseed);
	}

	public BlockDeviceContainer Container { get; }

	public string Name { get; }

	public int FileIndex { get; }

	public DeviceKind Characteristic { get; }

	public int HandleNumber { get; }

	/// <summary>
	/// A file that keeps no map of its blocks reports 0.
	/// </summary>
	public virtual long FileSize => 0L;

	public abstract int Read(IOParameters io);

	public abstract void Write(IOParameters io);

	/// <summary>
	/// Forgets the positions of the file's blocks, before they are loaded again.
	/// </summary>
	public virtual void Clear()
	{
	}

	public void Close() => Container.Close(this);

	public override string ToString() => GetType().Name + "(" + FileIndex + ", " + Name + ")";
}
