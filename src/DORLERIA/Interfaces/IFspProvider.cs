/*
 * Contract for a file system provider bound to a collection manager, mount point and prefix, with
 * Run returning an int, Stop, UnMount and a Started event.
 */
using System;
using System.Runtime.CompilerServices;

using DORLERIA.Collections;

namespace DORLERIA.Interfaces
{
    public interface IFspProvider
    {
        event EventHandler Started;

        ICollectionManager Collections { get; set; }
        string MountPoint { get; set; }
        string Prefix { get; set; }

        int Run();
        void Stop();
        void UnMount();
    }
}
