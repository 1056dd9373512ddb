/*
 * Represents an attribute name in two forms: PathName with the ":$" prefix and FileName without
 * it. Instances come only from the two factories: FromFileName validates a plain name and adds the
 * prefix, while FromPathName takes the last path segment as it stands.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Changes
{
    public class AttributeName
    {
        public readonly String PathName;
        
        public readonly String FileName;

        /// <summary>
        /// Example: ":$title" gives FileName "title".
        /// </summary>
        private AttributeName(String pathname)
        {
            if (!pathname.StartsWith(":$")) 
            {
                throw new ArgumentException("Invalid [AttributeName] argument; pathname must start with ':$'.");
            }
            PathName = pathname;
            FileName = pathname.Substring(2);
        }

        public static AttributeName FromFileName(String filename)
        {
            if (!NameValidation.ValidateFileName(filename))
            {
                throw new ArgumentException("Invalid [AttributeName] argument; must conform to filename.");
            }

            return new AttributeName(":$" + filename);
        }

        /// <summary>
        /// An empty path makes Last throw; a last segment without the prefix throws
        /// ArgumentException in the constructor.
        /// </summary>
        public static AttributeName FromPathName(IEnumerable<String> path)
        {
            return new AttributeName(path.Last());
        }

        public override String ToString()
        {
            return "AttributeName(" + PathName + ")";
        }
    }
}
