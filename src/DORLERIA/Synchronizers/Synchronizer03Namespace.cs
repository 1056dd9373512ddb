/*
 * Installs pulled change sets into the namespace from the pull task: it rejects any set without a
 * source, prefixes its paths with this synchronizer's path and writes it through the host's
 * namespace IO.
 */
using System;

using DORLERIA.Changes;
using DORLERIA.Interfaces;
using Common;

using static DORLERIA.Extensions.ChangeExtensions;

namespace DORLERIA.Synchronizers;

public abstract class Synchronizer03Namespace : Synchronizer02Store
{
    protected override void InstallChangeSet(ChangeSet cset)
    {
        this.ValidateNotInEventProcessing();

        TraceChangeSet(cset, $"M2444-09: SYNC change {cset.ID.To20String()} install source [{cset.Source}] ...");
        cset = ValidateChangeSetForNamespace(cset);
        cset = cset.PrependPath(Path, Template.Unspecified);
        this.IO.Write(cset);
    }

    private ChangeSet ValidateChangeSetForNamespace(ChangeSet cset)
    {
        if (cset.Source == null)
        {
            throw new Exception("E2351-01: changeset source [" + Store + "] did not properly tag its changeset.");
        }

        return cset;
    }
}
