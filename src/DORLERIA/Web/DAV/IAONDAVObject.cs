/*
 * Extends IDAVObject with the object's collection entry and its URI, a file-system projector and a
 * settable relative path.
 */
using DORLERIA.Web.DAV.Abstract;

using Communication.Interfaces;
using DORLERIA.FileSystems;
using DORLERIA.Collections;

namespace DORLERIA.Web.DAV {
	public interface IAONDAVObject
		: IDAVObject
	{
		ICollectionManagerEntry	Collection { get; }
		string					CollectionURI { get; }
		IFileSystemProjector	Projector { get; }
		string[]				RelativePath { get; set; }
	}
}
