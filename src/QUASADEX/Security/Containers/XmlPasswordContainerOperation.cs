/*
 * Runs protection control on XML password containers on behalf of an operation's actor.
 * ProtectionControl takes either a loaded container or a namespace handle; a namespace handle is
 * loaded into a new container whose owner is the actor. The only supported action is encrypt,
 * which encrypts the plain passwords and writes the file back to where it came from. The actor is
 * read when a file is loaded, so WithActor has to be called before ProtectionControl.
 */
using System;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Security.Containers
{
	internal class XmlPasswordContainerOperation : StandardOperation, IPasswordContainerProtection
	{
		public XmlPasswordContainerOperation(IExecutionContext ec) : base(ec)
		{
		}

		public object ProtectionControl(object argument, object action)
		{
			var container = ValidateContainer(argument);
			
			// The action name is lower-cased first, so "Encrypt" also matches.
			switch(ValidateContainerAction(action))
			{
				case "encrypt":  return EncryptPasswords(container);
				default:
					throw new NotSupportedException($"E3453-01: password container protection control action {action.ToString().Quote()} was not supported.");
			}
		}
		public IPasswordContainerProtection WithActor(object argument)
		{
			SetActor(argument);

			return this;
		}
		private IXmlPasswordContainer ValidateContainer(object argument)
		{
			switch(argument)
			{
				case IXmlPasswordContainer xc:  return xc;
				case INamespaceHandle     file: return LoadFile(file);
				default:
					if(argument == null)
					{
						throw new ArgumentException("E3453-05: password container argument required.");
					}

					throw new ArgumentException($"E3453-02: password container argument [{argument}] was not supported.");
			}
		}

		private IXmlPasswordContainer LoadFile(INamespaceHandle file)
		{
			var container = new XmlPasswordContainer(Target)
			{
				Owner = Actor,
			};
			
			container.Load(file);

			return container;
		}

		private string ValidateContainerAction(object argument)
		{
			switch(argument)
			{
				case string s:  return s.ToLower();
			}

			throw new ArgumentException($"E3453-03: password container action argument [{argument}] was not supported.");
		}
		
		private object EncryptPasswords(IXmlPasswordContainer argument)
		{
			// Constructing the Uri throws if the container's URI is null or not absolute, so a
			// container loaded without a location cannot be encrypted here.
			var location = new Uri(argument.URI);

			var control = new ProtectionControlResult();

			control.SubjectURI = location.ToString();

			// Only file locations can be written back. Any other location throws before a single
			// password is encrypted.
			if(location.IsFile)
			{
				if(argument.ProtectPasswords())
				{
					argument.SaveToLocalFile(location.LocalPath);

					control.State = ObjectState.completed;
				}
				else
				{
					// No plain passwords were found, so the file is left untouched.
					control.State = ObjectState.unmodified;
				}
			}
			else
			{
				throw new ArgumentException($"R3453-18: password container destination {location.ToString().Quote()} is not writable.");
			}

			return control;
		}
	}
}
