/*
 * Builds an action command descriptor fluently: each With method stores a value in a shared
 * parameter holder and returns the builder. Result copies the holder into a descriptor on the
 * first read. Because that copy happens once, scalar setters called after Result has been read do
 * not change the returned descriptor.
 */
namespace QUASADEX.Workspace
{
    using System;
    using System.Collections.Generic;

    using Commands.Workspace;
    using Converter;
    using Language.Syntax;

    public class ActionCommandFactory2
    {
        /// <summary>
        /// The holder that the With methods fill and ValidateResult reads; it is protected, so
        /// subclasses can reach it too.
        /// </summary>
        protected readonly ActionCommandFactory2.Parameters P = new ActionCommandFactory2.Parameters();

        private readonly Lazy<ActionCommandDescriptor> _result;

        public ActionCommandDescriptor Result => this._result.Value;

        public ActionCommandFactory2()
        {
            // Lazy defers building until Result is first read, then returns that same cached
            // descriptor on every later read.
            this._result = new Lazy<ActionCommandDescriptor>(this.ValidateResult);
        }

        public ActionCommandFactory2 WithIdentifier(string argument)
        {
            this.P.Identifier = argument;
            return this;
        }

        public ActionCommandFactory2 WithHeader(object header)
        {
            this.P.Header = header;
            return this;
        }

        public ActionCommandFactory2 WithCommandType(string argument)
        {
            this.P.CommandType = argument;
            return this;
        }

        public ActionCommandFactory2 WithCommandText(string argument)
        {
            this.P.CommandText = argument;
            return this;
        }

        public ActionCommandFactory2 WithParameter(string name, string value)
        {
            // Pairs accumulate in call order and duplicates are kept, so using the same name twice
            // adds two entries.
            this.P.Pairs.Add(new KeyValuePairSyntax(name, value));
            return this;
        }

        public ActionCommandFactory2 WithDescription(object description)
        {
            this.P.Description = description;
            return this;
        }

        public ActionCommandFactory2 WithInitializer(object argument)
        {
            if (argument != null)
            {
                // A null initializer adds nothing; otherwise its JSON-encoded form is stored as an
                // 'initializer' pair.
                this.P.Pairs.Add(new KeyValuePairSyntax("initializer", JsonInitializerEncoder.Encode(argument)));
            }
            return this;
        }

        public ActionCommandFactory2 WithMenuPath(params string[] segments)
        {
            // The array is stored as passed, not copied.
            this.P.MenuPath = segments;
            return this;
        }

        public ActionCommandFactory2 WithPresentation(ActionCommandPresentation presentation)
        {
            this.P.Presentation = presentation;
            return this;
        }

        public static ActionCommandDescriptor CreateActionLink(string identifier, string uri, string action, string header, object initializer = null)
        {
            var builder = new ActionCommandFactory2();
            // The uri becomes a 'parameter' pair placed ahead of any initializer pair; a null uri
            // adds no pair.
            if (uri != null)
            {
                builder = builder.WithParameter("parameter", uri);
            }
            builder = builder
                .WithCommandType("action-link")
                .WithInitializer(initializer)
                .WithCommandText(action)
                .WithIdentifier(identifier)
                .WithHeader(header);
            return builder.Result;
        }

        private ActionCommandDescriptor ValidateResult()
        {
            var result = new ActionCommandDescriptor();
            result.Identifier = this.P.Identifier;
            result.Header = this.P.Header;
            result.Description = this.P.Description;
            result.Type = this.P.CommandType;
            result.Text = this.P.CommandText;
            // An empty pair list becomes null, while a non-empty one is handed over as the same
            // list object, so later WithParameter calls still change the descriptor's parameters.
            result.Parameters = (0 < this.P.Pairs.Count) ? this.P.Pairs : null;
            result.MenuPath = this.P.MenuPath;
            result.Presentation = this.P.Presentation;
            return result;
        }

        protected class Parameters
        {
            public string CommandType;
            public string CommandText;
            public object Description;
            public string Identifier;
            public object Header;
            public string[] MenuPath;

            public ActionCommandPresentation Presentation;

            public readonly List<KeyValuePairSyntax> Pairs = new List<KeyValuePairSyntax>();
        }
    }
}
