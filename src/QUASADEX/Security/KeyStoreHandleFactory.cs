/*
 * Turns an identity locator into a keystore handle. A keystore locator already names its store and
 * is converted directly. Every other supported locator becomes a KeyStoreOpenCommand run on the
 * target, with the keystore kind chosen by the locator's type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Security
{
    /// <summary>
    /// Selects the keystore to use for the specified identityhandle.
    /// </summary>
    internal class KeyStoreHandleFactory : StandardOperation
    {
        public KeyStoreHandleFactory(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
        }

        public IKeyStoreHandle SelectKeyStore(Commands.Identity.IdentityLocator locator)
        {
            switch (locator)
            {
                case KeyStoreIdentityLocator k:
                    return SecurityConverter.ConvertToKeyStoreHandle(EC, k.Store);

                default:

                    var ks = new KeyStoreOpenCommand();

                    // The name is evaluated before the locator type is checked, so an unsupported
                    // locator still has its name converted before the exception is thrown.
                    ks.Name = ExpressionConverter.ConvertToString(EC, locator.Name);

                    switch (locator)
                    {
                        case LocalIdentityLocator _:

                            ks.Qualifier = new UserKeyStoreSpecifier();

                            break;

                        case DeviceIdentityLocator _:
                        {
                            ks.Qualifier = new DeviceKeyStoreSpecifier();
                            
                            break;
                        }

                        // Hosted identities use the same device keystore kind as device
                        // identities.
                        case HostedIdentityLocator _:

                            ks.Qualifier = new DeviceKeyStoreSpecifier();

                            break;

                        case TemporaryIdentityLocator _:

                            ks.Qualifier = new TemporaryKeyStoreSpecifier();

                            break;

                        default:

                            // Any locator type not listed above, including subclasses not matched
                            // by an earlier case, is rejected.
                            throw new ArgumentException("E2355-01: key-store did not accept [" + locator + "].");
                    }

                    // Runs the open command on the target and extracts the IKeyStoreHandle from
                    // its result.
                    return Target.ExecuteExtract<IKeyStoreHandle>(ks);
            }
        }
    }
}
