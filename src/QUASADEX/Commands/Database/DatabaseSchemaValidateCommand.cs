/*
 * Validates the schemas of a target database. ON is required. After it, WITH SCHEMA and CHECK may
 * come in any order. CHECK sets Action to the string 'check', and Action is otherwise null.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Database
{
    [SyntaxSpecification(@"
        ON DatabaseSpecifier . Database = $ .
        {
            WITH SCHEMA RuntimeTypeReference . AddSchema($) .
        |
            CHECK . Action = MakeString('check') .
        }
    ")]
    public class DatabaseSchemaValidateCommand : DatabaseCommand
    {
        public object Database;

        public object Action;

        /// <summary>
        /// Public, chainable wrapper around the private AddSchema named in the grammar.
        /// </summary>
        public DatabaseSchemaValidateCommand WithSchema(object schema)
        {
            this.AddSchema(schema);

            return this;
        }

        private void AddSchema(object argument)
        {
            this.Schemas.Add(argument);
        }

        /// <summary>
        /// Initialized inline, so repeated WITH SCHEMA clauses always have a list to add to.
        /// </summary>
        public List<object> Schemas = new List<object>();
    }
}
