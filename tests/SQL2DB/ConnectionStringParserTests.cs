using System;

using Security.P4363;

using SQL2DB.Client;

using Xunit;

namespace DRATAVELHostProgram.Tests.SQL2DB
{
	public class ConnectionStringParserTests
	{
		[Fact]
		public void EqualConnectionStringsShareOnePooledAdapter()
		{
			var parser = new ConnectionStringParser();

			var a = parser.ParseConnectionString("Data Source=/tmp/vdb-test;Initial Catalog=cat1");
			var b = parser.ParseConnectionString("data source = /tmp/vdb-test ; INITIAL CATALOG=cat0;Initial Catalog=cat1");
			var c = parser.ParseConnectionString("Data Source=/tmp/vdb-test;Initial Catalog=cat2");

			Assert.Same(a, b);
			Assert.NotSame(a, c);
		}

		[Fact]
		public void ServerOrMissingDataSourceIsRefused()
		{
			var parser = new ConnectionStringParser();

			Assert.Throws<NotSupportedException>(() => parser.ParseConnectionString("Server=;Data Source=/tmp/vdb-test"));
			Assert.Throws<ArgumentException>(() => parser.ParseConnectionString("Initial Catalog=cat1"));
		}

		[Fact]
		public void AdapterIsCreatedOnceTheMissingCredentialIsAdded()
		{
			var parser = new ConnectionStringParser();
			var cs = "Data Source=/tmp/vdb-test;Security=password;KeyID=POOLKEY2";

			Assert.Throws<ArgumentException>(() => parser.ParseConnectionString(cs));
			ProtectionManager.Instance.GetService("password").AddCredential(new PasswordCredential { KeyIdentifier = "POOLKEY2", Password = "secret" });

			Assert.NotNull(parser.ParseConnectionString(cs));
		}
	}
}
