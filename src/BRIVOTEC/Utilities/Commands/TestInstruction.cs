/*
 * Implements the test command. Parse takes every argument after the command word as a test name
 * and rejects anything that starts with a dash. With no names, execution lists the tests the
 * context knows about. Otherwise it runs each named test in order, one at a time.
 */
using Common;

using BRIVOTEC.Utilities.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Commands
{
    [AdapterCommand("test")]
    class TestInstruction : Instruction
    {
        public static TestInstruction Parse(string[] arguments)
        {
            var ix = new TestInstruction();
            
            if (arguments.Length > 1)
            {
                foreach (var arg in arguments.Skip(1))
                {
                    if (arg.StartsWith("-"))
                    {
                         // Throws on the first dash-prefixed argument, and the instance with any
                         // names read so far is dropped.
                         throw new ArgumentException("E5209-16: option " + arg.Quote() + " was not supported.");
                    }
                    ix.TestNames.Add(arg);
                }
            }

            return ix;
        }

        public List<string> TestNames { get; } = new();

        protected override async Task ExecuteOverride()
        {
            if (!TestNames.Any())
            {
                foreach (var test in Context.TestNames)
                {
                    Print("D5209-15: " + test);
                }
            }
            else
            {
                foreach (var test in TestNames)
                {
                    Print($"M5209-15: execute test {test.Quote()} ...\n**********************************************************");

                    // Awaited inside the loop, so a failing test stops the remaining ones and its
                    // exception leaves Execute.
                    await Context.RunTest(test);
                }
            }
        }
    }
}
