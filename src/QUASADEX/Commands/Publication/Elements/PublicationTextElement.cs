/*
 * Sealed content element with no grammar; its inherited Content is set in code.
 */
using QUASADEX.Commands.Publication.Abstract;

namespace QUASADEX.Commands.Publication.Elements
{
    public sealed class PublicationTextElement : PublicationContentElement
    {
        public PublicationTextElement() {}
    }
}
