/*
 * Configures a SQL schema template with an application name, a version string and a list of
 * resource names read from this class's own assembly.
 */
using System;
using System.Reflection;
using Common;
using Common.Data;

namespace BRIVOTEC.Consensus.Database
{
	internal class BRIVOTECDatabaseSchema : SqlSchemaTemplate
	{
		public BRIVOTECDatabaseSchema() : base()
		{
			this.ApplicationName	= "BRIVOTEC";
			this.Version			= "1.5.4061.1";

			// GetType() returns the runtime type, so a subclass defined in another assembly would
			// load these names from that assembly instead.
			this.AddResourceFiles(GetType().Assembly,
								  "CUBE_U_NETWORK_NODE",
								  "CUBE_U_CONSENSUS_KEY",
								  "CUBE_U_MASTER",
								  "CUBE_U_MASTER_ACTIVE",
								  "CUBE_U_ATTACHMENT",
								  "CUBE_P_NetworkNodeRegister",
								  "CUBE_P_NodeOpen",
								  "CUBE_P_NodeLoad",
								  "CUBE_P_NodeSynchronize",
								  "CUBE_P_MasterLoad",
								  "CUBE_P_MasterRegister",
								  "CUBE_P_MasterCapture",
								  "CUBE_P_AttachmentCapture",
								  "CUBE_P_AttachmentRead");
		}
	}
}
