/*
 * Display record describing one key store driver and its state.
 */
namespace QUASADEX.Commands.Security;

using System;
using Attributes;

public class KeyStoreDriverInfo
    {
        public string Name;
        public QUASADEX.ObjectState State;
        public object ConfigurationType, ImplementationType, Version;
        public bool IsTemporary;

        /// <summary>
        /// The attribute covers both Unique and Parameters, since they share this one declaration.
        /// </summary>
        [HtmlHiddenCell]
        public string Unique, Parameters;
    }
