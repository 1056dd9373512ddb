/*
 * Turns a content item's source specification into a readable stream backed by a stream
 * repository. Either constructor sets Repository before Parse uses it. When the content has no
 * source, Parse reads the repository directly by the content's original digest. Otherwise it
 * splits the source on spaces and expects "ec0" followed by a base32 digest of the stored bytes.
 * It then opens those bytes and hands them, together with the original digest, to an
 * IEncryptedContentReadStream obtained from ObjectFactory.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Common;

namespace DORLERIA.Content
{
    public class ContentSourceParser
    {
        public IStreamRepository Repository { get; private set; }

        public ContentSourceParser(IStreamRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Only objects that also implement INamespace are accepted; anything else throws
        /// ArgumentException, and the namespace's Repository must cast to IStreamRepository.
        /// </summary>
        public ContentSourceParser(INamespaceIO n)
        {
            if (n is INamespace ns)
            {
                this.Repository = (IStreamRepository) ns.Repository;
            }
            else
            {
                throw new ArgumentException("unable to derive repository from namespace object.");
            }
        }


        // Reads content via its source specification.
        public Stream Parse(IStreamContent sc)
        {
            var source = sc.Source;
            // With no source specification the content is read unmodified under its original
            // digest.
            if (source == null)
            {
                return new DORLERIA.Repositories.ContentReadStream(Repository, sc.OriginalDigest);
            }

            var temp = source.Split(' ');

            bool ec0 = false;
            byte[] digest = null;

            // State 0 skips tokens until "ec0", state 1 decodes the next token as the stored
            // digest, and state 2 rejects any further token; "ec0 D" ends in state 2, while "ec0 D
            // x" throws on "x".
            int state = 0;
            foreach (var s in temp)
            {
                switch (state)
                {
                    case 0:
                        if (s == "ec0")
                        {
                            ec0 = true;
                            state = 1;
                        }
                        break;
                    case 1:
                        if (s == "f")
                        {
                            throw new NotImplementedException();
                        }
                        else
                        {
                            digest = Base32Encoding.GetBytes(s);
                            state = 2;
                        }
                        break;
                    default:
                        throw new Exception("invalid content source specifier.");
                };
            }

            // A specification that never reaches a digest, such as an empty one or "ec0" alone,
            // ends here.
            if (state == 2)
            {
                var rs = new DORLERIA.Repositories.ContentReadStream(Repository, digest);

                var ecr = ObjectFactory.GetService<DORLERIA.Interfaces.IEncryptedContentReadStream>();
                return ecr.Open(rs, sc.OriginalDigest);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
