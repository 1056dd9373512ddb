/*
 * Wraps import publications in their encoded form. CatalogEncodedPublication takes its descriptor
 * and items from a publication record, and it produces content by passing that descriptor to a
 * supplied encoder. CatalogEncodedPublicationWithAnchors adds an anchor qualifier on top of a
 * publication that is already encoded. Each of the two returns itself or its wrapped publication
 * as the encoded result, so encoding is not applied a second time.
 */
using System;
using System.IO;
using System.Collections.Generic;

using QUASADEX.Commands.Catalog;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

using QUASADEX.StereoTypes;
using System.Threading;


namespace QUASADEX.Catalog.Import.Data {

  internal class CatalogEncodedPublication : CatalogRePublication {

    /// <summary>
    /// Shared by all instances and incremented atomically, so each instance gets a distinct number
    /// for ToString, starting at 1.
    /// </summary>
    private static int _sequence;

    public CatalogEncodedPublication(ICatalogImportPublication original, IPublicationRecord record, Func<Commands.Publication.PublicationDescriptor, Stream> encoder) : base(original) {
      Record = record ?? throw new ArgumentNullException();
      Encoder = encoder;
      _cepid = Interlocked.Increment(ref _sequence);
    }


    protected Func<Commands.Publication.PublicationDescriptor, Stream> Encoder { get; }


    public override object Kind => new EncodedPublicationKind();

    /// <summary>
    /// Calls Encoder with the current descriptor on every read, so each access runs the encoder
    /// again.
    /// </summary>
    public override Stream Content => Encoder(Descriptor);

    public override ContentType ContentType => new ContentTypes.Applications.EncodedPublicationContentType();

    public override Commands.Publication.PublicationDescriptor Descriptor => Record.GetPublicationDescriptor();

    public IPublicationRecord Record { get; }

    public override IEnumerable<object> Items => Descriptor.Items;

    public override string ToString() {
      return GetType().Name + $"({_cepid}, {Original})" ;
    }

    /// <summary>
    /// The publication is already encoded, so this returns itself and ignores the encoder argument.
    /// </summary>
    public override ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder) => this;

    private readonly int _cepid;

  }

  internal class CatalogEncodedPublicationWithAnchors : CatalogRePublication {
    
    public CatalogEncodedPublicationWithAnchors(ICatalogImportPublication encoded, IQualifier anchor) : base(encoded) {
      // Only an encoded publication may carry anchors; any other kind throws ArgumentException,
      // and a null anchor throws ArgumentNullException.
      if (encoded.Kind is EncodedPublicationKind) {
        _anchor = anchor ?? throw new ArgumentNullException();
      } else {
        throw new ArgumentException("E2227-01: expected encoded publication.");
      }
    }

    public override object Kind => new EncodedPublicationWithAnchorsKind();

    public override IQualifier Anchor => _anchor;

    public override string ToString() {
      return "ENCODED(" + Anchor.ToDisplayName() + ", " + Original + ")";
    }

    /// <summary>
    /// Returns the wrapped encoded publication and drops the anchor layer.
    /// </summary>
    public override ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder) => Original;

    private readonly IQualifier _anchor;
  }
}
