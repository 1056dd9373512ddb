/*
 * Encodes four replication record types in a tag-based binary format. Each record is written as a
 * type tag, then optional tagged fields, then an EndOfRecord tag. Reading uses the first tag to
 * choose the type, then reads field tags in any order until EndOfRecord, rejects unknown tags, and
 * checks that the result is of the requested type. Stream reads pass through a CryptoStream built
 * on the transform from AcquireProtection, while writes go to the stream with no transform.
 * Extension methods write and read tags as variable-length integers.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using Common;

using DORLERIA.Streams;
using DORLERIA.Streams.Serialization;
using DORLERIA.Exceptions;
using DORLERIA.Publications.Data;
using DORLERIA.Replication.Data;
using DORLERIA.Replication.IO;
using DORLERIA.Security.Data;
using DORLERIA.Security.Streams;

using Security.Interfaces;

namespace DORLERIA.Replication
{
    /// <summary>
    /// Replication data serializer.
    /// </summary>
    [IncludeType(typeof(ReplicationSerializerExtensions))]
    public class ReplicationDataSerializer
    {
        #region Public Interface

        public ReplicationDataSerializer()
        {
        }

        /// <summary>
        /// ToArray is called after the writer has been disposed; MemoryStream.ToArray still returns
        /// the contents of a closed stream.
        /// </summary>
        public byte[] SerializeToArray(object argument)
        {
            byte[] result;

            using (var stream = new MemoryStream())
            {
                this.SerializeToStream(stream, argument);
                result = stream.ToArray();
            }

            return result;
        }

        public void SerializeToStream(Stream stream, object argument)
        {
			using (var writer = new SerializationWriter(stream))
			{
                this.SerializeToWriter(writer, argument);
            }
        }

        /// <summary>
        /// The type tag is written before the fields are checked, so a missing required field
        /// throws after part of the record is already in the writer. An unsupported type throws
        /// before anything is written. EndOfRecord is appended after every supported type.
        /// </summary>
        public void SerializeToWriter(SerializationWriter writer, object argument)
        {
			switch (argument)
            {
                case CollectionManifestPublication cm:
			    {
				    writer.WriteTag(ReplicationElementTag.CollectionManifest4381);
				    // Required: a null or whitespace-only URI throws an ApplicationException
				    // instead of being skipped.
				    this.SerializeString(writer, ReplicationElementTag.CollectionURI, cm.CollectionURI, optional: false);
				    this.SerializeString(writer, ReplicationElementTag.DisplayName, cm.DisplayName, optional: true);
				}
				break;

                case ChangeSetPublication cs:
			    {
				    writer.WriteTag(ReplicationElementTag.ChangeSet);

				    this.SerializeString(writer, ReplicationElementTag.UserName, cs.Author, optional: true);
				    this.SerializeString(writer, ReplicationElementTag.ChangeSetIdentifier, cs.ChangeSetIdentifier, optional: true);

				    // A default time is left out, and reading leaves the field at its default, so
				    // the value survives a round trip.
				    if (default(DateTime) != cs.ChangeSetTime)
				    {
					    writer.WriteTag(ReplicationElementTag.ChangeSetTime);
					    writer.WriteDateTime(cs.ChangeSetTime);
				    }

				    // The locator has no null check, unlike the optional fields written through
				    // SerializeBuffer.
				    writer.WriteTag(ReplicationElementTag.Locator);
				    writer.WriteBuffer(cs.EncodedLocator);
			    }
				break;

                case PublicationManifestHeader pm:
			    { 
				    writer.WriteTag(ReplicationElementTag.Manifest);

				    // The header's URI is stored under the CollectionURI tag, and the reader maps
				    // that tag back to URI for this record type.
				    this.SerializeString(writer, ReplicationElementTag.CollectionURI, pm.URI, optional: true);
				    this.SerializeString(writer, ReplicationElementTag.ContentType, pm.ContentType, optional: true);
				    this.SerializeBuffer(writer, ReplicationElementTag.PublicationKey, pm.PublicationKey, optional: true);

				    this.SerializeBuffer(writer, ReplicationElementTag.Locator, pm.EncodedLocator, optional: true);
			    }
				break;

                case ProtectedPublication pp:
			    {
				    writer.WriteTag(ReplicationElementTag.ProtectedPublication);

				    this.SerializeString(writer, ReplicationElementTag.KeyIdentifier, pp.KeyIdentifier, optional: true);
					// With a null KeySource, both the content key and the locations are omitted.
					this.SerializeBuffer(writer, ReplicationElementTag.ContentKey, pp.KeySource?.ContentKey, optional: true);
				    // Locations are joined with ';' and split on ';' when read, so a location that
				    // itself contains ';' comes back as two entries.
				    this.SerializeString(writer, ReplicationElementTag.RepositoryLocations, pp.KeySource?.Locations?.ToSeparatorList(";"), optional: true);
				    this.SerializeBuffer(writer, ReplicationElementTag.Content, pp.ProtectedContent, optional: true);
			    }
				break;

                default:
			        throw new NotSupportedException($"E4266-05: DORLERIA replication could not serialize [{ argument?.ToString() }].");
            }

			writer.WriteTag(ReplicationElementTag.EndOfRecord);
        }

        public T DeserializeFromReader<T>(SerializationReader reader)
        {
			object argument;

            // This first tag picks the record type; any other tag is rejected at the default case.
            var tag = reader.ReadTag();

			switch (tag)
            {
				case ReplicationElementTag.CollectionManifest4381:
				    var cm = new CollectionManifestPublication();
				    
                    // Fields may appear in any order, and a repeated tag overwrites the earlier
                    // value.
                    while (ReplicationElementTag.EndOfRecord != (tag = reader.ReadTag()))
                    {
                        switch (tag)
                        {
                            case ReplicationElementTag.CollectionURI:
                                cm.CollectionURI = reader.ReadString();
                                break;

						    case ReplicationElementTag.DisplayName:
                                cm.DisplayName = reader.ReadString();
                                break;

                            default:
							    throw this.UnacceptedTag(tag);
						}
					}

			    argument = cm;
				break;

				case ReplicationElementTag.ChangeSet:
				    var cs = new ChangeSetPublication();

                    while (ReplicationElementTag.EndOfRecord != (tag = reader.ReadTag()))
                    {
                        switch (tag)
                        {
						    case ReplicationElementTag.ChangeSetIdentifier:
                                cs.ChangeSetIdentifier = reader.ReadString();
							    break;

						    case ReplicationElementTag.ChangeSetTime:
							    cs.ChangeSetTime = reader.ReadDateTime();
							    break;

						    case ReplicationElementTag.UserName:
                                cs.Author = reader.ReadString();
							    break;

						    case ReplicationElementTag.Locator:
                                cs.EncodedLocator = reader.ReadBuffer();
							    break;

                            default:
							    throw this.UnacceptedTag(tag);
						}
					}

			    argument = cs;
				break;

				case ReplicationElementTag.Manifest:
				    var manifest = new PublicationManifestHeader();

                    while (ReplicationElementTag.EndOfRecord != (tag = reader.ReadTag()))
                    {
                        switch (tag)
                        {
						    case ReplicationElementTag.CollectionURI:
                                manifest.URI = reader.ReadString();
							    break;

						    case ReplicationElementTag.ContentType:
                                manifest.ContentType = reader.ReadString();
							    break;

						    case ReplicationElementTag.Locator:
                                manifest.EncodedLocator = reader.ReadBuffer();
							    break;

						    case ReplicationElementTag.PublicationKey:
                                manifest.PublicationKey = reader.ReadBuffer();
							    break;

                            default:
							    throw this.UnacceptedTag(tag);
						}
					}

			    argument = manifest;
				break;

				case ReplicationElementTag.ProtectedPublication:
				    var pp = new ProtectedPublication();

                    while (ReplicationElementTag.EndOfRecord != (tag = reader.ReadTag()))
                    {
                        switch (tag)
                        {
						    case ReplicationElementTag.KeyIdentifier:
							    pp.KeyIdentifier = reader.ReadString();
							    break;

						    case ReplicationElementTag.Content:
							    pp.ProtectedContent = reader.ReadBuffer();
							    break;

						    case ReplicationElementTag.ContentKey:
						        // Either key-source tag creates KeySource on first sight, so
						        // KeySource stays null only when neither tag is present.
						        pp.KeySource = pp.KeySource ?? new CryptogramSource();
								pp.KeySource.ContentKey = reader.ReadBuffer();
							    break;

						    case ReplicationElementTag.RepositoryLocations:
						        pp.KeySource = pp.KeySource ?? new CryptogramSource();
								// For example, "a;b" becomes the list ["a", "b"].
								pp.KeySource.Locations = reader.ReadString().Split(';').ToList();
							    break;

                            default:
							    throw this.UnacceptedTag(tag);
						}
					}

			    argument = pp;
				break;

                default:
				    throw this.UnacceptedTag(tag);
			}

			// Asking for the wrong type, such as ChangeSetPublication when the buffer holds a
			// manifest record, fails with an ArgumentException after the whole record has been
			// read.
			if (argument is T result)
			{
			    return result;
			}

			throw new ArgumentException($"E4270-06: serializer expected [{ typeof(T).Name }], got [{ argument?.ToString() }].");
        }

		public T DeserializeFromStream<T>(Stream stream)
        {
			T result;

			// The transform, the crypto stream and the reader are disposed in reverse order once
			// the single record has been read.
			using (var protection = this.AcquireProtection(protecting: false))
			using (var crypto = new CryptoStream(stream, protection, CryptoStreamMode.Read))
			using (var reader = new SerializationReader(crypto))
			{
			    result = this.DeserializeFromReader<T>(reader);
			}

			return result;
        }

        public T DeserializeFromBuffer<T>(byte[] buffer)
        {
			T result;

			using (var stream = new MemoryStream(buffer))
			{
				result = this.DeserializeFromStream<T>(stream);
            }

			return result;
        }

        /// <summary>
        /// For parameter-in/parameter-out.
        /// </summary>
        public void DeserializeFromBuffer<T>(byte[] buffer, out T result)
        {
            // Wraps the returning overload so that T can be inferred from the out argument.
            result = DeserializeFromBuffer<T>(buffer);
        }

        #endregion

        #region Privates

        private ICryptoTransform AcquireProtection(bool protecting)
        {
            return new ProtectionIdentityTransform();
	    }

        private void SerializeString(SerializationWriter writer, ReplicationElementTag tag, string value, bool optional = false)
        {
            // Whitespace-only text counts as missing, and other text is trimmed, so "  abc " is
            // written as "abc".
            if (NormalizeString(value) is string text)
            {
				writer.WriteTag(tag);
				writer.Write(text);
            }

            else if (!optional)
            {
				throw new ApplicationException($"E4266-20: element { tag } required.");
            }
        }

        private void SerializeBuffer(SerializationWriter writer, ReplicationElementTag tag, byte[] data, bool optional = false)
        {
            // Only null counts as missing; an empty array is still written with its tag.
            if (data is byte[] input)
            {
				writer.WriteTag(tag);
				writer.WriteBuffer(input);
            }

            else if (!optional)
            {
				throw new ApplicationException($"E4381-13: element { tag } required.");
            }
        }

        private string NormalizeString(string argument)
        {
            return String.IsNullOrWhiteSpace(argument) ? null : argument.Trim();
        }

        /// <summary>
        /// Throws itself instead of returning, so at each call site the exception comes from inside
        /// this method.
        /// </summary>
        private Exception UnacceptedTag(ReplicationElementTag tag)
        {
            throw new ArgumentException($"E4266-09: serialization tag [{ tag }] was not accepted.");
        }

        #endregion
    }

    internal static class ReplicationSerializerExtensions
    {
        public static void WriteTag(this SerializationWriter writer, ReplicationElementTag tag)
        {
            // The enum value is widened to long and written as a variable-length integer.
            writer.WriteVarInteger((long) tag);
        }

        public static ReplicationElementTag ReadTag(this SerializationReader reader)
        {
            // The value read is narrowed to int before it is cast to the enum.
            return (ReplicationElementTag) (int) reader.ReadVarInteger();
        }
    }
}
