/*
 * Records a state change with a discriminator, the new ObjectState and an event time; it has
 * serialization syntax but no parse grammar.
 */
using System;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
    [SerializationSyntax(SyntaxIdentifier.PublicationStateTypeName)]
    public class PublicationStateElement : PublicationElement
    {
        [SerializationSyntax(1)]
        public object Discriminator;

        [SerializationSyntax(2)]
        public ObjectState NewState;

        [SerializationSyntax(3)]
        public DateTime EventTime;

        public PublicationStateElement() {}

        /// <summary>
        /// Shows only NewState, leaving out the discriminator and the time.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name + "(" + this.NewState.ToString() + ")";
        }
    }
}
