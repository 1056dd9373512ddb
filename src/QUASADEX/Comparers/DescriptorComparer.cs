/*
 * Compares arbitrary objects by value through reflection. Value types and strings use their own
 * Equals and GetHashCode, collections compare element by element in order, and other objects
 * compare each member that GetDataMembers returns. AreEqual settles nulls and runtime types, and
 * the recursive helpers call back into it for every member and element, so these rules hold at
 * each level. Hashing follows the same split, so equal objects hash alike. Recursion keeps no
 * record of visited objects, so only acyclic graphs finish.
 */
namespace QUASADEX.Comparers {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Common;

    /// <status date="20170805">Implemented (preliminary)</status>
    public class DescriptorComparer: IEqualityComparer<object> {
        /// <summary>
        /// Two nulls are equal; one null, or differing runtime types, is unequal. For example, a
        /// List&lt;int&gt; and an int[] that hold the same numbers are unequal here.
        /// </summary>
        public static bool AreEqual(object left, object right) {
            bool result;
            if (left == null && right == null) {
                result = true;
            }
            else if (left == null || right == null) {
                result = false;
            }
            else if (left.GetType() != right.GetType()) {
                result = false;
            }
            else {
                result = AreEqualRecurse(left, right);
            }
            return result;
        }

        /// <summary>
        /// Implements IEqualityComparer&lt;object&gt;.Equals; new hides the inherited static
        /// object.Equals(object, object), which has the same two-argument form.
        /// </summary>
        public new bool Equals(object x, object y) {
            return AreEqual(x, y);
        }

        /// <status>Untested (preparatory)</status>
        public int GetHashCode(object obj) {
            var result = GetHashCodeRecurse(obj, 0);
            return result;
        }

        /// <status>Untested (preparatory)</status>
        static int GetHashCodeRecurse(object obj, int depth) {
            var hc = 0;
            try {
                if (obj != null) {
                    var type = obj.GetType();
                    // Strings are tested here before the IEnumerable branch, so a string hashes as
                    // a whole rather than character by character; AreEqualRecurse uses the same
                    // order.
                    if (IsElementaryType(type)) {
                        hc = obj.GetHashCode();
                    }
                    else {
                        if (typeof(IEnumerable).IsAssignableFrom(type)) {
                            // Element hashes are summed, so order does not change the result. [1,
                            // 2] and [2, 1] hash alike even though AreEqual calls them unequal,
                            // which the hash contract allows.
                            foreach (var e in (IEnumerable)obj) {
                                hc += GetHashCodeRecurse(e, depth + 1);
                            }
                        }
                        else {
                            foreach (var match in type.GetDataMembers()) {
                                var mobj = match.GetValue(obj);
                                if (mobj != null) {
                                    // Null members add nothing. Since AreEqual treats two null
                                    // members as equal, this keeps equal objects' hashes equal,
                                    // and mixing in the member name separates the same value held
                                    // under different members.
                                    hc += match.Name.GetHashCode() + GetHashCodeRecurse(mobj, depth + 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception outcome) {
                // throw; rethrows the original exception with its stack, so the warning only
                // records the argument. Because every recursion level has this handler, one
                // failure is logged once per enclosing level.
                Log.Warning("W2590-03: descriptor comparer argument [{0}]:\n{1}", obj, outcome.ToSummaryString());
                throw;
            }
            return hc;
        }

        /// <status date="20170805">Implemented (preliminary)</status>
        static bool AreEqualRecurse(object left, object right) {
            bool result;
            try {
                var ltype = left.GetType();
                if (IsElementaryType(ltype)) {
                    result = left.Equals(right);
                }
                else {
                    if (typeof(IEnumerable).IsAssignableFrom(ltype)) {
                        result = AreCollectionsEqual((IEnumerable)left, (IEnumerable)right);
                    }
                    else {
                        // Starts as true, so a type with no data members compares equal; the loop
                        // stops at the first member pair that AreEqual rejects, which also checks
                        // nulls and exact types.
                        result = true;
                        var lmatches = ltype.GetDataMembers();
                        foreach (var match in lmatches) {
                            var lvalue = match.GetValue(left);
                            var rvalue = match.GetValue(right);
                            result = AreEqual(lvalue, rvalue);
                            if (!result) {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception outcome) {
                Log.Warning("W2590-04: descriptor comparer arguments [{0}, {1}]:\n{2}", left, right, outcome.ToSummaryString());
                throw;
            }
            return result;
        }

        /// <status date="20170805">Implemented (preliminary)</status>
        static bool AreCollectionsEqual(IEnumerable left, IEnumerable right) {
            var result = true;
            // Walks both enumerators in step. Trace [1, 2] against [1, 2, 3]: both yield 1 and 2,
            // and left ends with result still true. The extra MoveNext on right then finds 3, so
            // the result becomes false.
            var le = left.GetEnumerator();
            var re = right.GetEnumerator();
            while (le.MoveNext()) {
                if (!re.MoveNext()) {
                    result = false;
                    break;
                }
                if (!(result = AreEqual(le.Current, re.Current))) {
                    break;
                }
            }
            if (result && re.MoveNext()) {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Enums and other structs count as elementary along with primitives, so their fields are
        /// never walked through GetDataMembers.
        /// </summary>
        private static bool IsElementaryType(System.Type type) {
            return type.IsValueType || type == typeof(string);
        }

    }
}
