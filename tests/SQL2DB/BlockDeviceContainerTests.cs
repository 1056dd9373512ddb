using System;
using System.IO;
using System.Linq;
using System.Text;

using SQL2DB.BlockDevices;

using Xunit;

namespace DRATAVELHostProgram.Tests.SQL2DB
{
	public class BlockDeviceContainerTests
	{
		[Fact]
		public void TwoFilesWrittenAreEachReadBackWholeAfterTheContainerIsOpenedAgain()
		{
			var path = Path.Combine(Path.GetTempPath(), "bdc-" + Guid.NewGuid().ToString("N"));
			var text1 = string.Concat(Enumerable.Range(0, 500).Select(i => "row " + i + ";"));
			var text2 = "second file";
			try
			{
				using (var container = new BDCS4225(path))
				{
					var data = Encoding.ASCII.GetBytes(text1);
					var stream = new BlockDeviceStream(container.Open("table1.dat"));
					stream.Write(data, 0, 3000);
					stream.Write(data, 3000, data.Length - 3000);
					stream.File.Close();
					stream = new BlockDeviceStream(container.Open("table2.dat"));
					stream.Write(Encoding.ASCII.GetBytes(text2), 0, text2.Length);
					stream.File.Close();
				}

				using (var container = new BDCS4225(path))
				{
					var file1 = container.Open("table1.dat");
					var file2 = container.Open("table2.dat");
					Assert.Equal(text1, new StreamReader(new BlockDeviceStream(file1), Encoding.ASCII).ReadToEnd());
					Assert.Equal(text2, new StreamReader(new BlockDeviceStream(file2), Encoding.ASCII).ReadToEnd());
					Assert.Equal(text1.Length, file1.FileSize);
					file1.Close();
					file2.Close();
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void AWriterThatFlushesTheStreamOnDisposeWritesItsText()
		{
			var path = Path.Combine(Path.GetTempPath(), "bdc-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (var container = new BDCS4225(path))
				{
					var file = container.Open("table1.dat");
					using (var writer = new StreamWriter(new BlockDeviceStream(file), Encoding.ASCII))
						writer.Write("row 1;");
					Assert.Equal("row 1;", new StreamReader(new BlockDeviceStream(file), Encoding.ASCII).ReadToEnd());
					file.Close();
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ReadBeforeTheFirstBlockCoversOnlyTheRequestedRange()
		{
			var map = new BlockDeviceSegmentMap();
			map.Write(100, 10, 1, null);

			var piece = Assert.Single(map.Read(0, 10));
			Assert.Equal(0, piece.FileOffset);
			Assert.Equal(10, piece.Length);
		}
	}
}
