namespace Common.ParserFramework.Syntax
{
    using System;

    /// <summary>
	/// Klasse für die Repräsentation einer Definition in der Product-Menge
	/// </summary>
    public abstract class Definition : Productions.DerivedProduction
    {
        /// <summary>
        /// Set only through SetRule; the outer production and Inner both point to the same object.
        /// </summary>
        protected Productions.OuterProduction _outer;

        public string Key { get; private set; }

        /// <summary>
        /// Within the rule trees this member holds a link to the defining type such that resolving is no
        /// longer necessary.
        /// </summary>
        public System.Type ClassType { get; private set; }

        public override string Name { get { return GetType().Name + "(" + Key + ")"; } }
        
        protected Definition(string key)
            { Key = key; }

        /// <summary>
        /// The key defaults to the class type's simple name.
        /// </summary>
        protected Definition(System.Type classtype)
            : this(classtype.Name)
            { ClassType = classtype; }

        public Definition(DefinitionReference defref)
        { Key = defref.Key; }
        
        /// <summary>
        /// Links the rule in both directions: the outer production learns its owning definition.
        /// </summary>
        internal void SetRule(Productions.OuterProduction inner)
        {
            (_outer) = inner;
            _outer.Definition = this;
            Inner = inner; 
        }
    }

}
