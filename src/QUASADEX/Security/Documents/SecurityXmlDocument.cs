/*
 * XML document with a fixed base URI that flags any later change to a node value.
 */
using System.Xml;


namespace QUASADEX.Security.Documents
{
	internal class SecurityXmlDocument : XmlDocument
	// ============================================================
	{
		public bool IsModified { get; private set; }

		public override string BaseURI { get; }

		public SecurityXmlDocument(string baseuri)
		{
			BaseURI						= baseuri;
			// NodeChanged fires only for value changes, so inserting or removing nodes leaves
			// IsModified false.
			NodeChanged					+= OnNodeChanged;
		}

		private void OnNodeChanged(object sender, XmlNodeChangedEventArgs e)
		{
			IsModified					= true;
		}
	}
}
