/*
 * Turns a procedure's declared parameters into one parameter-load instruction each, in declaration
 * order. Each value comes from the caller's collection, or else from the declared default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace SQL2DB.Client {
   using SQL2DB.Op;
   using SQL2DB.Op.Load;
   using SQL2DB.Diagnostics;
   using SQL2DB.Interfaces;
   using SQL2DB.LogicalSchema;
   using SQL2DB.Interop;


   internal static class VdbParameterApplicator {

      /// <summary>
      /// Apply dotnet parameter into instructions
      /// </summary>
      /// <param name="procedure">The procedure whose parameters are loaded.</param>
      /// <param name="arguments">The parameter collection supplying the argument values.</param>
      /// <returns>One parameter load instruction per procedure parameter.</returns>
      public static IEnumerable<Instruction> Apply(IDataEngineCodelet procedure, VdbParameterCollection arguments) {
         RuntimeChecking.Check(procedure.Parameters != null, null);

         // Because the method is an iterator, nothing runs until the result is enumerated. A
         // missing required parameter throws at that point, after the instructions for earlier
         // parameters have already been yielded.
         foreach (IParameter parm in procedure.Parameters) {
            string name = parm.Name;
            VdbParameter arg = TryLookup(arguments, name); // lookup w/o arg name
            Instruction ins;

            if (arg != null) {
               ins = InstructionFactory.CreateParameterLoadInstruction(arg.Value);

            }
            else if (parm.DefaultValue != null) {
               // A default of null fails the test above, so a parameter with a null default must
               // be supplied by the caller.
               ins = InstructionFactory.CreateParameterLoadInstruction(parm.DefaultValue);
            }
            else {
               throw new ParameterRequiredException("E4222-05: procedure requires parameter " + name.Quote() + ".");
            }

            yield return ins;
         }
      }

      private static VdbParameter TryLookup(VdbParameterCollection arguments, string name) {
         VdbParameter found = null;
         VdbParameter tmp;
         bool retry;

         // Tries the name as given, then strips one leading @ per round and tries again. A
         // parameter declared as @@id is looked up as @@id, then @id, then id. A collection key
         // with an @ that the declared name lacks is never matched.
         do {
            // Contains is checked first because GetParameterByName throws for a missing name.
            if (arguments.Contains(name) && (tmp = arguments.GetParameterByName(name) as VdbParameter) != null) {
               found = tmp;
               retry = false;
            }
            else if (name.StartsWith("@")) {
               name = name.Substring(1);
               retry = true;
            }
            else {
               retry = false;
            }
         } while (found == null && retry);

         return found;
      }
   }
}
