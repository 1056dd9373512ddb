/*
 * Collects the deployment types into one ITypeSet, drawing on the deployment command namespaces
 * and the stereotype namespaces. GetTypes yields them lazily in a fixed order. First come the four
 * stage types, then the application and stereotype types, then the two condition types. The
 * package element types and their parameters follow, then the package commands, and the result
 * types come last. Nothing is cached or deduplicated, so each enumeration walks the full list
 * again.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Deployment.Conditions;
using QUASADEX.Commands.Deployment.Elements;

using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Deployment;
using QUASADEX.StereoTypes.UserInterfaces;
using QUASADEX.Commands.Deployment.Results;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class DeploymentCommandTypeSet : ITypeSet
    {
        /// <summary>
        /// Yields sixty-four distinct types, one per iterator step, each time the sequence is
        /// enumerated. Position carries no meaning the code relies on. PackageStageElement, for
        /// example, sits between the template commands and the result types rather than with the
        /// other element types.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(PackageStage);
            yield return typeof(SourceStage);
            yield return typeof(UserStage);
            yield return typeof(LocalStage);
            yield return typeof(ApplicationPrototype);
            yield return typeof(UserInterfaceApplication);
            yield return typeof(StartupApplication);
            yield return typeof(ExtensionStereoType);
            yield return typeof(ToolApplication);
            yield return typeof(GeneralPackageStereoType);
            yield return typeof(PackageCompendiumStereoType);
            yield return typeof(ServicePackageStereoType);
            yield return typeof(PresentationActionStereoType);
            yield return typeof(PresentationResourceStereoType);
            yield return typeof(PresentationDefaultPageStereoType);
            yield return typeof(PresentationScriptStereoType);
            yield return typeof(PresentationStyleStereoType);
            yield return typeof(ExecutableActionStereoType);
            yield return typeof(TemplateActionStereoType);
            yield return typeof(PackageEventCondition);
            yield return typeof(InstallationFirstTimeCondition);
            // From here through PackageDestinationElement come the package element types, headed
            // by IPackageElement. PackageParameters follows directly after them.
            yield return typeof(IPackageElement);
            yield return typeof(PackageElement);
            yield return typeof(PackageIncludeElement);
            yield return typeof(PackageNameElement);
            yield return typeof(PackageTitleElement);
            yield return typeof(PackageVersionElement);
            yield return typeof(PackageDependencyElement);
            yield return typeof(PackageEventElement);
            yield return typeof(PackageOnInstallElement);
            yield return typeof(PackageOnRemoveElement);
            yield return typeof(PackageOnBeforeUpdateElement);
            yield return typeof(PackageOnAfterUpdateElement);
            yield return typeof(PackageOnCheckRequisiteElement);
            yield return typeof(PackageFileElement);
            yield return typeof(PackageGeneratorElement);
            yield return typeof(PackageEssentialElement);
            yield return typeof(PackageExcludeFilterElement);
            yield return typeof(PackageBranchElement);
            yield return typeof(PackageServiceElement);
            yield return typeof(PackageDestinationElement);
            yield return typeof(PackageParameters);
            // The package commands run from here through PackageTemplateEnumerateCommand,
            // beginning with the two package-manager commands and PackageCommand.
            yield return typeof(PackageManagerGetCommand);
            yield return typeof(PackageManagerStatusCommand);
            yield return typeof(PackageCommand);
            yield return typeof(PackageBuildCommand);
            yield return typeof(PackageListCommand);
            yield return typeof(PackageLoadCommand);
            yield return typeof(PackageMountCommand);
            yield return typeof(PackagePublishCommand);
            yield return typeof(PackageResolveCommand);
            yield return typeof(PackageExportCommand);
            yield return typeof(PackageStatusCommand);
            yield return typeof(PackageInstallCommand);
            yield return typeof(PackageChooseCommand);
            yield return typeof(PackageUpdateCommand);
            yield return typeof(PackageTouchCommand);
            yield return typeof(PackageTemplateCommand);
            yield return typeof(PackageTemplateSearchCommand);
            yield return typeof(PackageTemplateEnumerateCommand);
            yield return typeof(PackageStageElement);
            // The closing three entries are the package result collection, its item type and the
            // touch result.
            yield return typeof(PackageResultCollection);
            yield return typeof(PackageResultItem);
            yield return typeof(PackageTouchResult);
        }
    }
}
