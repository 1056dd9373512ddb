/*
 * Provides a checksum, examination bindings and the examinee change set; computetag defaults to
 * false.
 */
using QUASADEX.Commands.Testing.Results;
using Common;

namespace QUASADEX.Interfaces
{

[ObjectFactory]
public interface IBuildTagComputer
{
    byte[] GetChecksum();
    ExaminationBindings GetExaminationBindings(bool computetag = false);
    object GetExamineeChangeSet();
}
}
