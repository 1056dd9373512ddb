using System;
using System.IO;
using System.Linq;

using SQL2DB.BlockDevices;

using Xunit;

namespace DRATAVELHostProgram.Tests.SQL2DB
{
	public class BlockDeviceContainerTests
	{
		[Fact]
		public void WrittenBlocksAreReadBackAfterTheContainerIsOpenedAgain()
		{
			var path = Path.Combine(Path.GetTempPath(), "bdc-" + Guid.NewGuid().ToString("N"));
			var data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
			try
			{
				using (var container = new BDCS4225(path))
				{
					var file = container.Open("table1.dat");
					var stream = new BlockDeviceStream(file);
					stream.Write(data, 0, 3000);
					stream.Write(data, 3000, 2000);
					file.Close();
				}

				using (var container = new BDCS4225(path))
				{
					var file = container.Open("table1.dat");
					var read = new byte[data.Length];
					Assert.Equal(data.Length, new BlockDeviceStream(file).Read(read, 0, read.Length));
					Assert.Equal(data, read);
					Assert.Equal(data.Length, file.FileSize);
					file.Close();
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
