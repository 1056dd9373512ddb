using System.Runtime.CompilerServices;

// The query planner's classes are internal; the tests plan queries through them.
[assembly: InternalsVisibleTo("DRATAVELHostProgram.Tests")]
