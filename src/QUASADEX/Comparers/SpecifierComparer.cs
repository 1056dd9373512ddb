/*
 * Equates specifiers only when their runtime types match, then compares the field that identifies
 * each known kind: service ID, domain, text or data bytes. GetHashCode hashes the same fields, so
 * equal specifiers hash alike. Kinds without a branch hash by their type, which matches
 * CompareSameType treating two of them of one type as equal.
 */
namespace QUASADEX.Comparers {
    using System;
    using System.Collections.Generic;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Content.Specifiers;
    using QUASADEX.Commands.Identifiers;
    using Common;

    public class SpecifierComparer: IEqualityComparer<Specifier> {
        public bool Equals(Specifier x, Specifier y) {
            if (x == null && y == null) {
                return true;
            }
            if (x == null || y == null) {
                return false;
            }
            var tx = x.GetType();
            var ty = y.GetType();
            if (tx == ty) {
                return CompareSameType(x, y);
            }
            return false;
        }

		/// <summary>
		/// Called only from Equals after the runtime types match, so each cast of y to x's type
		/// succeeds.
		/// </summary>
		private bool CompareSameType(Specifier x, Specifier y) {
            if (x is GuidServiceSpecifier service) {
                return service.ID == ((GuidServiceSpecifier)(object)y).ID;
            }
            if (x is DomainServiceSpecifier domainService) {
                var ys = (DomainServiceSpecifier)(object)y;
                return Equals(domainService.Domain, ys.Domain);
            }
            if (x is TextContentSpecifier text) {
                var ts = (TextContentSpecifier)(object)y;
                // Case-sensitive comparison under the current culture, because ignoreCase is
                // false.
                return string.Compare(text.Text, ts.Text, false) == 0;
            }
            if (x is BinaryContentSpecifier binary) {
                var ys = (BinaryContentSpecifier)(object)y;
                return new ByteArrayComparer().Compare(binary.Data, ys.Data) == 0;
            }
            // Text and binary content are matched above; any other ContentSpecifier throws
            // NotSupportedException, and GetHashCode does the same.
            if (x is ContentSpecifier) {
                throw new NotSupportedException();
            }
            return true;
        }

        /// <status>Implemented (preliminary)</status>
        public int GetHashCode(Specifier argument) {
            if (argument is GuidServiceSpecifier service) {
                return service.ID.GetHashCode();
            }
            if (argument is DomainServiceSpecifier domainService) {
                // Hashes only Domain, through this comparer as Equals compares it; a null Domain
                // hashes to 0.
                return domainService.Domain == null ? 0 : GetHashCode(domainService.Domain);
            }
            if (argument is TextContentSpecifier tcs) {
                return tcs.Text.GetHashCode();
            }
            if (argument is BinaryContentSpecifier bcs) {
                return new ByteArrayComparer().GetHashCode(bcs.Data);
            }
            if (argument is ContentSpecifier) {
                throw new NotSupportedException();
            }
            return argument.GetType().GetHashCode();
        }
    }
}
