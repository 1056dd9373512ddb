/*
 * Supplies a fixed set of runtime types through ITypeSet, covering test filters, capture locators,
 * report specifiers, result and summary items, outcome stereotypes and test commands. The set is
 * held in one static readonly array that is built once when the class is first used and is shared
 * by every instance. GetTypes is the only member that exposes it. Calling GetTypes on different
 * instances, or calling it repeatedly, yields the same array contents in the same order, because
 * no code here rebuilds or reorders the array.
 */
namespace QUASADEX.Configuration.CommandTypeSets {
    using System;
    using Common;
    using QUASADEX.Commands;

    /// <summary>
    /// Type set for test execution: filters, capture locators, results, outcome stereotypes and the
    /// test commands.
    /// </summary>
    public class TestingCommandTypeSet: ITypeSet {
        /// <summary>
        /// Returns the static array itself as an enumerable rather than building a new sequence, so
        /// enumeration follows declaration order. For example, TestFilter is yielded before its ten
        /// filter entries, and TestCaptureLocator is yielded before its database, file and catalog
        /// locators. Adding a type only means appending it to the array below; nothing else here
        /// needs to change.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Type> GetTypes() => _types;

        /// <summary>
        /// BinaryIdentifier is also in the storage set, so a test-only setup can still serialize
        /// identifiers. Each concrete filter and capture locator sits beside its abstract base, so
        /// polymorphic members can be resolved.
        /// </summary>
        private static readonly Type[] _types = new Type[] {
            typeof(BinaryIdentifier),
            typeof(QUASADEX.StereoTypes.Testing.TestResultStereoType),
            typeof(QUASADEX.Commands.Testing.Results.BuildTagResult),
            typeof(QUASADEX.Commands.Testing.Abstract.TestFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestClassFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestSetFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestAssemblyFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestMethodFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestConclusiveFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestFailedFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestCompletedFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestHangingFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestPendingFilter),
            typeof(QUASADEX.Commands.Testing.Filters.TestApplicableFilter),
            typeof(QUASADEX.Commands.Testing.TestingPublication),
            typeof(QUASADEX.Commands.Testing.Parameters.TestReportSpecifier),
            typeof(QUASADEX.Commands.Testing.Parameters.TestChildProcessReportSpecifier),
            typeof(QUASADEX.Commands.Testing.Results.ExaminationBindings),
            typeof(QUASADEX.Commands.Testing.Parameters.TestCaptureLocator),
            typeof(QUASADEX.Commands.Testing.Parameters.TestDatabaseCaptureLocator),
            typeof(QUASADEX.Commands.Testing.Parameters.TestFileCaptureLocator),
            typeof(QUASADEX.Commands.Testing.Parameters.TestCatalogCaptureLocator),
            typeof(QUASADEX.Commands.Testing.Results.TestResultItem),
            typeof(QUASADEX.Commands.Testing.Results.TestMethodResultItem),
            typeof(QUASADEX.Commands.Testing.Results.TestClassResultItem),
            typeof(QUASADEX.Commands.Testing.Results.TestResultCollection),
            typeof(QUASADEX.Commands.Testing.Results.TestCapturePublicationItem),
            typeof(QUASADEX.Commands.Testing.Results.TestResultSummaryItem),
            typeof(QUASADEX.Commands.Testing.Results.TestResultSummary),
            typeof(QUASADEX.StereoTypes.Testing.TestNotExecuted),
            typeof(QUASADEX.StereoTypes.Testing.TestSuccessful),
            typeof(QUASADEX.StereoTypes.Testing.TestFailed),
            typeof(QUASADEX.StereoTypes.Testing.TestNotApplicable),
            typeof(QUASADEX.Commands.Testing.Parameters.TestRequisites),
            typeof(QUASADEX.Commands.Testing.Abstract.TestCommand),
            typeof(QUASADEX.Commands.Testing.TestListCommand),
            typeof(QUASADEX.Commands.Testing.TestRunCommand),
            typeof(QUASADEX.Commands.Testing.TestPrepareCommand),
            typeof(QUASADEX.Commands.Testing.TestClearCommand),
        };
    }
}
