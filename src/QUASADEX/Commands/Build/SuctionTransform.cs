using Common;
using System.Collections.Generic;
using QUASADEX.Commands.Namespace.Abstract;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Encapsulates a trasform which is performed by the Suction build tool
    /// </summary>
    [SyntaxSpecification(@"
        GoalSyntax = general-string . AddGoal($) . ;

        AssemblySyntax = 
        (
            general-string . AddAssembly(MakeString($)) . 
        |
            CURRENT . AddAssembly(MakeLong(0)) .
        );

        {
            ON NamespacePathSpecifier . Source = $ .
        |
            GOAL GoalSyntax { ',' GoalSyntax }
        |
            ASSEMBLY AssemblySyntax { ',' AssemblySyntax }
        |
            NAME general-string . Name = $ .
        |
            LIBRARY . IsLibrary = $ .
        |
            PROJECT
            (
                COPY . Emit = MakeLong(1) .
            |
                ORIGINAL . Emit = MakeLong(2) .
            )
        }
    ")]
    public class SuctionTransform : NamespaceTransform
    {
        /// <summary>
        /// Hook to help with syntax construction
        /// </summary>
        /// <param name="goal"></param>
        void AddGoal(string goal) => Goals.Add(goal);

        /// <summary>
        /// Hook to help with syntax construction
        /// </summary>
        /// <param name="s"></param>
        void AddAssembly(object s) => Assemblies.Add(s);

        /// <summary>
        /// Gets the "goals" of the suction transform
        /// </summary>
        public List<string> Goals = new List<string>();

        /// <summary>
        /// Gets the architecture specifiers for which the suction transform is targeting
        /// </summary>
        public List<object> Assemblies = new List<object>();

        /// <summary>
        /// Gets/sets the source for the suction transform
        /// </summary>
        public object Source;

        /// <summary>
        /// Gets/sets the name
        /// </summary>
        public string Name;

        /// <summary>
        /// Specifies whether the suction transform is a library
        /// </summary>
        public bool IsLibrary;

        /// <summary>
        /// Gets/sets the emit for the suction transform
        /// </summary>
        public object Emit;
    }

}
