/*
 * Tests visual constraints by type, looking through constraint collections. CheckVisualConstraint
 * recurses, so a collection nested in a collection is searched fully, and a null constraint is
 * false. Expand opens only the top level.
 */
using QUASADEX.Commands.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Extensions
{
    public static class VisualConstraintEvaluator
    {
        public static bool IsLogicalPath(this VisualConstraint vc) => CheckVisualConstraint(vc, typeof(LogicalPathVisualConstraint));
        public static bool IsContentOnly(this VisualConstraint vc) => CheckVisualConstraint(vc, typeof(ContentOnlyVisualConstraint));
        public static bool IsMinimal(this VisualConstraint vc) => CheckVisualConstraint(vc, typeof(MinimalRepresentationVisualConstraint));
        public static bool IsBrowser(this VisualConstraint vc) => CheckVisualConstraint(vc, typeof(BrowserVisualConstraint));

        public static bool CheckVisualConstraint(this VisualConstraint? vc, Type constraintype)
        {
            if (vc == null) return false;
            if (vc is VisualConstraintCollection)
                return ((VisualConstraintCollection)vc).Constraints.Any(c => CheckVisualConstraint(c, constraintype));
            return constraintype.IsAssignableFrom(vc.GetType());
        }

        public static IEnumerable<VisualConstraint> Expand(this VisualConstraint vc)
        {
            if (vc is VisualConstraintCollection) return ((VisualConstraintCollection)vc).Constraints;
            // A single constraint comes back as a one-element sequence, so callers can treat both
            // shapes alike.
            return new[] { vc };
        }
    }
}
