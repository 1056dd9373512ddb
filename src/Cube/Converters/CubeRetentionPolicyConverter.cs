using Cube.Exceptions;
using Cube.Interface;
using System;

namespace Cube.Converters
{
    /* ---------------------------------------------------------------------------
     *  CubeRetentionPolicyConverter
     *  Static factory/conversion methods for policy classes.
     * -------------------------------------------------------------------------*/
    public static class CubeRetentionPolicyConverter
    {
        /* -----------------------------------------------------------------
         *  ConvertToPolicyClass
         * ---------------------------------------------------------------*/
        /// <summary>Return a [RetentionPolicyClass] object if the argument can be
        /// coherently converted into one; otherwise throw an exception.</summary>
        public static RetentionPolicyClass ConvertToPolicyClass(object argument)
        {
            RetentionPolicyClass ret;
            // A null argument fails the "is" test and gets the ArgumentException. Only an actual
            // RetentionPolicyClass instance passes, and no conversion from other types is
            // attempted.
            if (argument is RetentionPolicyClass)
                ret = (RetentionPolicyClass) argument;
            else
                throw new ArgumentException("E2145-02: cannot convert [" + argument + "] into a policy-class.");

            return ret;
        }
    }
}
