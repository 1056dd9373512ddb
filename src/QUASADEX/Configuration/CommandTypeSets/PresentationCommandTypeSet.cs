/*
 * Lists the presentation types as an ITypeSet: the decorator reference, view and presentation
 * commands, view result, rendering methods, and the URL container results and command. They are
 * replayed in the same order on each enumeration.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Presentation.Results;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public  class PresentationCommandTypeSet : ITypeSet {
        public IEnumerable<Type> GetTypes() {
            yield return typeof(DecoratorReference);
            yield return typeof(ViewCommand);
            yield return typeof(PresentationCreateCommand);
            yield return typeof(PresentationDecoratorQueryCommand);
            yield return typeof(ViewResult);
            // RenderingMethod comes before its text, frame, image, video, download and namespace
            // variants.
            yield return typeof(RenderingMethod);
            yield return typeof(TextRenderingMethod);
            yield return typeof(FrameRenderingMethod);
            yield return typeof(ImageRenderingMethod);
            yield return typeof(VideoRenderingMethod);
            yield return typeof(DownloadRenderingMethod);
            yield return typeof(NamespaceRenderingMethod);
            // The URL collection and container item results precede the command that lists URL
            // containers.
            yield return typeof(UrlCollectionResult);
            yield return typeof(UrlContainerItemResult);
            yield return typeof(UrlContainerListCommand);
        }
    }
}
