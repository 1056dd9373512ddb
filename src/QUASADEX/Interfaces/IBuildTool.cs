/*
 * Build tool interfaces: a disposable tool takes an installer, a temporary directory manager, an
 * input namespace, options, string parameters and a relative path through separate calls, while
 * Run takes no arguments. Results come back as untyped ResultItems.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Build;

namespace QUASADEX.Interfaces
{

public interface IBuildTool : IDisposable
{
    string DisplayName { get; }
    string InputDirectory { get; }
    string OutputDirectory { get; }
    IEnumerable<object> ResultItems { get; }

    void Configure(IBuildToolInstaller installer, ITemporaryDirectoryManager temporary);
    void SetOption(object argument);
    void SetInput(INamespaceHandle source);
    void Prepare(string relpath);
    void SetParameters(string p);
    void Run();
}

public interface IBuildToolFromDescriptor : IBuildTool
{
    void SetDescriptor(BuildToolDescriptor desc);
}

public interface IBuildToolInstaller
{
    IExecutionTarget Target { get; }

    string Install(object argument);
}

public interface IBuildToolProjectorSettings : IBuildTool
{
    bool IsInputProjected { get; }
}
}
