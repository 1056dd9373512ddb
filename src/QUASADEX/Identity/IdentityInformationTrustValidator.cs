namespace QUASADEX.Identity
{
    using QUASADEX.Operations;
    using QUASADEX.Trust;
    using Common;
    using Extensions;
    using StereoTypes.Information;
    using StereoTypes.Trust;
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// Provide support for determination of identity information publication
    /// requirements.
    /// </summary>
    class IdentityInformationTrustValidator : StandardOperation
    {
        /// <summary>
        /// The expected kind.
        /// </summary>
        private Type _requestedkind;

        /// <summary>
        /// The signers validation specifier.
        /// </summary>
        private TrustStatement _signers;

        /// <summary>
        /// The resolution criteria.
        /// </summary>
        private ResolutionStatement _resolution;

        /// <summary>
        /// The subject.
        /// </summary>
        private readonly Interfaces.IPrincipalHandle _subject;

        /// <summary>
        /// Gets the error encountered.
        /// </summary>
        /// 
        /// <value>
        /// The error.
        /// </value>
        public Exception Error { get; private set; }


        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// 
        /// <value>
        /// The subject.
        /// </value>
        protected Interfaces.IPrincipalHandle Subject => _subject;


        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        /// 
        /// <param name="ec">
        /// The execution context.
        /// </param>
        /// 
        /// <param name="subject">
        /// The subject identity.
        /// </param>
        /// 
        /// <param name="journal">
        /// The journal.
        /// </param>
        public IdentityInformationTrustValidator(IExecutionContext ec, Interfaces.IPrincipalHandle subject, OperationJournalWriter journal = null)
            : base(ec, journal)
        {
            // Null is not rejected here; it is only dereferenced when a signer rule builds its
            // signer from Subject.
            _subject = subject;
        }


        /// <summary>
        /// Validate that a catalog item contains a publication with an acceptable
        /// identity signer.
        /// </summary>
        /// 
        /// <param name="item">
        /// The stereo-type item.
        /// </param>
        /// 
        /// <param name="requestedkind">
        /// The requested stereo-type kind.
        /// </param>
        /// 
        /// <param name="signers">
        /// The acceptable signer identities.
        /// </param>
        /// 
        /// <returns>
        /// <c>true</c> if valid, <c>false</c> otherwise.
        /// </returns>
        public bool ValidatePublicationSigner(Commands.Catalog.Results.CatalogResultItem item, Type requestedkind, QUASADEX.Trust.TrustStatement signers)
        {
            // All rules run even after one fails, so the caller sees every problem at once rather
            // than only the first.
            List<Action>    list;
            // Stays null until the first rule fails, so a clean run allocates no list and the null
            // check decides the outcome.
            List<Exception> problems = null;

            // Each call resets the resolution criteria, so a reused validator starts every check
            // from the same state.
            _resolution = new IndifferentStatement();

            // Every failure, including a missing stereo-type or an unsupported kind, ends in a
            // false return with Error set; nothing escapes to the caller.
            try
            {
                // These fields must be set before the rules run, because the rule delegates read
                // them instead of taking arguments.
                _requestedkind = requestedkind;
                _signers = signers;

                // establish the metadata attachment(s), for this particular kind of information.
                CheckPublicationStereoType(requestedkind, item.Descriptor.Items.OfType<Commands.Publication.StereoTypeElement>().Select(e => e.Status?.GetType()).OfType<Type>());

                // validate the acceptable signer(s) as determined by the content base on stereo type.
                list = this.DetermineSignerRules(requestedkind).ToList();

                // ToList forces the iterator, so an unsupported kind throws before any rule runs
                // and is caught by the outer handler.
                foreach (var rule in list)
                {
                    try 
                    {
                        rule.Invoke();
                    }
                    catch (Exception ex)
                    {
                        problems = problems ?? new List<Exception>();
                        problems.Add(ex);
                    }
                } //foreach

                if (problems != null)
                {
                    // The rule errors are wrapped together; the outer catch stores this aggregate
                    // in Error and returns false.
                    throw new AggregateException("E2378-04: identity publication validation error.", problems);
                }

                return true;
            }
            catch (Exception e)
            {
                // Error is only assigned on failure and is not cleared on success, so a value from
                // an earlier failed call can remain.
                this.Error = e;
                return false;
            }

        } //ValidatePublicationSigner()


        /// <summary>
        /// Determine the acceptable signer rules for the stereo-type kinds.
        /// </summary>
        /// 
        /// <param name="requestedkind">
        /// The requested kind.
        /// </param>
        /// 
        /// <returns>
        /// The list of validation action(s).
        /// </returns>
        private IEnumerable<Action> DetermineSignerRules(Type requestedkind)
        {


            // Every supported kind currently maps to the same single rule; a new kind must be
            // added here or it is rejected below.
            if (requestedkind == typeof(PersonaCommonNameInformation))
            {
                yield return this.MustBeSignedByIdentity;
            }

            else if (requestedkind == typeof(PersonaDescriptionInformation))
            {
                yield return this.MustBeSignedByIdentity;
            }

            else if (requestedkind == typeof(StereoTypes.DisplayNameInformation))
            {
                yield return this.MustBeSignedByIdentity;
            }

            else if (requestedkind == typeof(MailRelaySettingsInformation))
            {
                yield return this.MustBeSignedByIdentity;
            }

            else if (requestedkind == typeof(PersonaPresenceInformation))
            {
                yield return this.MustBeSignedByIdentity;
            }

            else if (requestedkind == typeof(ServiceCredentialInformation))
            {
                yield return this.MustBeSignedByIdentity;
            }

            else
            {
                // As this is an iterator, the throw happens on enumeration, not when the method is
                // called.
                throw new Exceptions.PrincipalInformationTrustException($"E2378-03: publication kind [{requestedkind}] was not supported.");
            }
        }


        /// <summary>
        /// Validate signer as signer identity.
        /// </summary>
        private void MustBeSignedByIdentity()
        {
            // The subject supplied at construction is the required signer, checked against the
            // signer statement given for this call.
            this.EC.QualifyTrustAccept(null, this._signers, new PersonaInformationSigner(Subject));
        }


        /// <summary>
        /// Validate that the publication contains the stereo-type kind for the expected content.
        /// </summary>
        /// 
        /// <param name="requested">
        /// The requested kind.
        /// </param>
        /// 
        /// <param name="stereotypes">
        /// The publication stereo-types.
        /// </param>
        private void CheckPublicationStereoType(Type requested, IEnumerable<Type> stereotypes)
        {
            // Status entries that are null are dropped before this point, so they never match the
            // requested kind.
            if (!stereotypes.Contains(requested))
            {
                throw new Exceptions.PrincipalInformationTrustException($"E2378-02: publication does not contain requested stereo-type [{requested.Name}], found [{stereotypes.ToSeparatorList()}].");
            }
        }

    } //class
} //ns
