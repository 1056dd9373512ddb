/*
 * Adds optional key-stream protection on top of the change-set store. When a first-time store
 * should be protected, validation first tries to create protection, restarts IO and moves to a
 * ProtectionJustCreated state. A failure becomes an error event only when protection is required,
 * and otherwise only a warning. While headers are read, a key-envelope entry loads protection, and
 * this needs a credential. By default, creation returns null or throws when protection is
 * required, and loading is unsupported.
 */
using DORLERIA.Exceptions;
using Common;
using System;
using Security.Interfaces.Protection;
using DORLERIA.Extensions;

namespace DORLERIA.Implementation.FileStore
{
	public abstract class FileStore12Protection : FileStore11ChangeSets
	{
		// construction
		protected FileStore12Protection()
			: base()
		{
		}

		/// <summary>
		/// A Loaded state subtype recording that protection was created during this validation.
		/// </summary>
		private class ProtectionJustCreated : FileStore01State.Loaded
		{ }

		// access
		private IKeyStreamFactory _ksf;
		protected sealed override IKeyStreamFactory KSF => _ksf;

		public override object Protection => _ksf;

		// process
		protected override void ProcessValidate(
			ValidateEvent e)
		{
			// attempt to create protection
			if (State is FileStore01State.IFirstTime
				&& ShouldProtect)
			{
				// Runs before base.ProcessValidate, so protection is attempted ahead of the base
				// validation.
				TryCreateProtection();
			}
			base.ProcessValidate(e);
		}

		// between header and streams
		protected override void ProcessHeader()
		{
			// optional
			if ((int)Reader.Current.Kind == (int)QUASADEX.Attributes.SyntaxIdentifier.KeyEnvelope)
			{
				// cryptogram if found
				TryLoadCryptogram();
			}
			else
			{
				// process next header
				base.ProcessHeader();
			}
		}

		// protection: create
		protected virtual IKeyStreamFactory CreateProtection()
		{
			// verify
			if (ProtectionRequired)
			{
				throw new InvalidOperationException(
					$"E2967-03: file store protection is required.");
			}

			// return
			return null;
		}

		// protection: load
		protected virtual IKeyStreamFactory LoadProtection()
			=> throw new NotSupportedException(
				$"E2967-04: file store [{this}] does not support protection.");

		private void TryLoadCryptogram()
		{
			// verify
			if (Credential == null)
			{
				// Unlike creation, this exception is not caught here and leaves ProcessHeader.
				throw new CredentialMissingException(
					$"E2024-04: file store credential required for cryptogram.");
			}

			// load
			_ksf = LoadProtection();

			// IO restarts only when a factory was actually loaded, and a null result leaves
			// reading as it is.
			if (_ksf != null)
			{
				// restart
				InvalidateIO(false);
			}
		}

		private void TryCreateProtection()
		{
			try
			{
				// verify
				if (Credential == null)
				{
					throw new CredentialMissingException(
						$"E2024-05: credential required for protection.");
				}

				// create protection
				_ksf = CreateProtection();

				// continue
				InvalidateIO(false);
				// This is reached even when CreateProtection returned null, so IO is restarted and
				// the state changes without a factory.
				SetState(new ProtectionJustCreated());
			}
			catch (Exception ex)
			{
				// post event
				if (ProtectionRequired)
				{
					this.QueueEvent<ErrorEvent>(new ErrorEvent(ex));
				}
				else
				{
					// just warn
					Log.Warning(
					   "[{0}] protection is not enabled:\n{1}",
					   this, ex.ToSummaryString());
				}
			}
		}
	}
	// FileStore12Protection
}
// DORLERIA.Implementation
