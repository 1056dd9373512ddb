/*
 * Provides static query, recall and publish operations over an IPublicationSource. Query and
 * Recall run a SearchTask and keep only records that the acting user signed and whose cached
 * publication key equals the SHA-256 of the publication identifier. Publish resolves the acting
 * context, optionally applies collection security, and looks up what already exists. It then runs
 * one PublishTask per repository and detaches superseded versions. Afterwards it may publish a
 * notification manifest to each notifiable participant (through a nested Publish), push channel
 * advice for notification manifests, and report everything to a publication manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;

using Security.Context;

using DORLERIA.Manifest;
using DORLERIA.Security;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Security.Data;
using DORLERIA.Exceptions;
using DORLERIA.Diagnostics;
using DORLERIA.Changes;
using DORLERIA.Messages;
using DORLERIA.Extensions;
using DORLERIA.Validation;
using DORLERIA.Streams;

namespace DORLERIA.Shell
{
	/// <summary>
	/// Provides publisher operations.
	/// </summary>

	public static class DORLERIAPublisher
	{
		#region Flags

		/// <summary>
		/// These flags are expression-bodied, so each use asks ClassTrace again, and a flag
		/// switched while running takes effect at the next check.
		/// </summary>
		private static bool ShowActions		=> ClassTrace.IsTraceEnabled(typeof(DORLERIAPublisherActionsTraceFlag));
		private static bool ShowWarnings	=> ClassTrace.IsTraceEnabled(typeof(DORLERIAPublisherWarningsTraceFlag));
		private static bool Verbose			=> ClassTrace.IsTraceEnabled(typeof(DORLERIAPublisherVerboseTraceFlag));
		/// <summary>
		/// When this flag is set, channels that fail validation are dropped with a warning instead
		/// of making SendToChannels throw an AggregateException.
		/// </summary>
		private static bool IgnoreInvalidChannels	=> ClassTrace.IsTraceEnabled(typeof(DORLERIAPublisherIgnoreInvalidChannelsTraceFlag));

		/// <summary>
		/// Callers build interpolated messages before the call, so that text is created even when
		/// condition is false; only logging is skipped. The header pads the class name to 30
		/// characters.
		/// </summary>
		private static void Trace(bool condition, string message, params object[] data)
		{
			if(condition) Log.CreateDebug().WithHeader("[{0,-30}] {1}", "DORLERIAPublisher", message).WithData(data).Submit();
		}

		/// <summary>
		/// Works like Trace but logs at warning severity; callers pass true to log regardless of
		/// any flag.
		/// </summary>
		private static void Warning(bool condition, string message, params object[] data)
		{
			if (condition) Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", "DORLERIAPublisher", message).WithData(data).Submit();
		}

		#endregion

		#region Classes

		/// <summary>
		/// Holds the state of one Publish call: Attached collects the per-repository publish
		/// results, Detached holds the supersede detach result, and _notifications holds the
		/// participant announcements.
		/// </summary>
		private class PublishContext 
		{
			private readonly Lazy<PublicationResultCollection> _result;
			private List<AnnouncementResult>? _notifications;

			public PublicationResultCollection? Detached { get; set; }

			public PublicationResultCollection Attached { get; private set; }

			/// <summary>
			/// Result is lazy, so it is built on first read and never rebuilt; Publish reads it
			/// only after Attached, Detached and notifications are filled, and anything added later
			/// would not appear.
			/// </summary>
			public PublicationResultCollection Result => _result.Value;

			/// <summary>
			/// Exposes only this run's PublishTask results, so supersession compares existing
			/// publications against what was just published.
			/// </summary>
			public IEnumerable<PublicationResult> ItemsPublished => Attached.Results;

			public PublishContext()
			{
				// ValidateResult puts detached results first, then attached. For example, 1
				// detached and 2 attached give a list of 3 with the detached one at index 0.
				// Notifications stays null when nothing was announced.
				_result = new Lazy<PublicationResultCollection>(ValidateResult);
				Attached = new PublicationResultCollection() { Results = new() };
			}

			private PublicationResultCollection ValidateResult()
			{
				var det = Detached?.Results ?? Enumerable.Empty<PublicationResult>();
				var att = Attached?.Results ?? Enumerable.Empty<PublicationResult>();

				return new PublicationResultCollection() { Results = det.Concat(att).ToList(), Notifications = _notifications?.ToList() };
			}

			public void AddPublished(PublicationResult presult)
			{
				Attached ??= new() { Results = new() };
				Attached.Results.Add(presult);
			}

			public void AddNotifications(IEnumerable<AnnouncementResult> prcol)
			{
				_notifications ??= new();
				_notifications.AddRange(prcol);
			}
		}

		#endregion

		#region Public extensions

		/// <summary>
		/// Wraps the manifest in a ManifestPublicationSource and delegates to the source Query
		/// overload. A null actor falls back to the source's author inside ValidateSecurity.
		/// </summary>
		public static async Task<PublicationResultCollection> Query(IPublicationManifest manifest, ISecurityContext? actor = null)
		{
			var result = new PublicationResultCollection();
			var source = new ManifestPublicationSource(manifest, actor);

			result.Results = (await source.Query(actor: actor)).ToList();

			return result;
		}

		/// <summary>
		/// Rejects a source without a publication identifier, then resolves the actor (explicit
		/// actor, else source author, else ArgumentException). It then queries with the source's
		/// repositories, content type and anchors.
		/// </summary>
		public static async Task<PublicationResult[]> Query(this IPublicationSource source, ICertificateResolver? resolver = null, ISecurityContext? actor = null)
		{
			// check args:

			if(source.PublicationIdentifier == null)
			{
				throw new ArgumentException("E4522-17: publication-identifier required.");
			} 

			// check security:

			actor = ValidateSecurity(source, actor);
	
			// run query:

			var result = await Query(source.PublicationIdentifier, actor, source.Repositories, source.ContentType, source.Anchors);

			// return response:

			return result;
		}

		/// <summary>
		/// Searches the given repositories, then filters the found records with MatchPublication,
		/// and finally converts the surviving records into PublicationResult items. An empty search
		/// skips the hashing and filtering.
		/// </summary>
		public static async Task<PublicationResult[]> Query(string pubid, ISecurityContext actor, IEnumerable<IRepositoryLocator> repositories, string? contenttype, IEnumerable<byte[]>? anchors)
		{
			// check security:

			var rac = ValidateRepositoryAccessContext(actor);

			// run query:

			var sresult = await new SearchTask(rac)
				.WithContentType(contenttype)
				.WithRepositories(repositories)
				.WithAnchors(anchors)
				.Start();

			// check results:

			if(sresult.Publications.Any())
			{
				// Hashes the identifier once per query; MatchPublication then compares this digest
				// byte by byte with each record's stored key.
				var pubkey = pubid.ToSHA256();

				sresult.Publications = sresult.Publications.Where(p => MatchPublication(pubkey, p, actor)).ToArray();
			}

			// return response:

			var result = PublicationOperations.ConvertSearchResult(sresult).ToArray();

			return result;
		}

		/// <summary>
		/// Collects the publications already listed on the source and, optionally, matching search
		/// hits, then detaches all of them. Security comes only from source.Author here. Unlike
		/// Query, this search is not narrowed by content type.
		/// </summary>
		public static async Task<PublicationResultCollection> Recall(this IPublicationSource source, ICertificateResolver? resolver = null, bool enablesearch = true)
		{
			// check security:

			var security = ValidateSecurity(source);

			// validate repository:

			var rac = ValidateRepositoryAccessContext(security);

			// prepare collection:

			var tobedetached = source.Publications.ToList().AsEnumerable();

			// With enablesearch false, no repository search runs and only the publications listed
			// on the source are detached.
			if(enablesearch)
			{
				// run query:

				var sresult = await new SearchTask(rac)
					.WithRepositories(source.Repositories)
					.WithAnchors(source.Anchors)
					.Start();

				// check results:

				if(sresult.Publications.Any())
				{
					// Applies the same signer and publication-key filter as Query, using the
					// author-derived security context.
					var pubkey = source.PublicationIdentifier.ToSHA256();

					sresult.Publications = sresult.Publications.Where(p => MatchPublication(pubkey, p, security)).ToArray();
				}

				// retrieve targets: 

				if(sresult.Publications.Any())
				{
					tobedetached = tobedetached.Concat(PublicationOperations.ConvertSearchResult(sresult));

					// Count() and ToDebugString enumerate the concatenated sequence here, and
					// Recall enumerates it again because Concat is deferred.
					Trace(ShowActions, $"M4513-04: conceal found {tobedetached.Count()} attachments(s) to detach ...", tobedetached.ToDebugString());
				}
			}

			// recall:

			var result = await Recall(tobedetached, security);

			// return result:

			return result;
		}

		/// <summary>
		/// Detaches the given results under security. An empty sequence skips the DetachTask and
		/// returns a freshly constructed, empty collection.
		/// </summary>
		public static async Task<PublicationResultCollection> Recall(IEnumerable<PublicationResult> tobedetached, ISecurityContext security)
		{
			PublicationResultCollection result;

			if(tobedetached.Any())
			{
				// run detach:

				result = await new DetachTask(security)
					.WithPublications(tobedetached)
					.Start();

				// This line relies on the DetachTask result having a non-null Results list.
				Trace(ShowActions, $"M4513-03: recall detached {result.Results!.Count} publication(s):", result.ToDebugString());
			}
			else
			{
				Trace(ShowActions, $"M4513-14: recall has not found anything to DETACH.");

				result = new ();
			}

			// return result:

			return result;
		}

		/// <summary>
		/// Runs in a fixed order: security, collection security, existing lookup, per-repository
		/// publish, supersede detach, reporting, notifications, channels, audit. Existing
		/// publications are queried before publishing, so the versions written in this call are not
		/// among the candidates for detaching.
		/// </summary>
		public static async Task<PublicationResultCollection> Publish(this IPublicationSource source, ICertificateResolver? resolver = null, IManifestCache? cache = null, ISecurityContext? signer = null, IPublicationManager? pubman = null)
		{
			// prepare context:

			var context = new PublishContext();
			// Receives the change-set locator of the last repository's PublishTask. It stays null
			// when there are no repositories and is only consumed by SendToChannels.
			var pcsetlocator = null as IStreamLocator;

			// check security:

			var actor = ValidateSecurity(source, signer);

			// check change set:

			var changeset = source.ChangeSet;

			// check collection security:

			if(source.HasCollectionSecurity)
			{
				// Runs before anything is written, so group security is in place when the
				// PublishTasks run. ApplyCollectionSecurity acts only if Sharing is a
				// SharingGroup.
				await ApplyCollectionSecurity(source, resolver, cache);
			}

			// retrieve existing:

			var existing = await QueryExistingPublications(source, actor);

			// publish to repositories:

			Trace(ShowActions, $"M4516-02: publishing to {source.Repositories.Count()} repositories ...", changeset.ToDebugString(), source.Repositories.Select(r => r.Location).ToSeparatorList("\n"), source.AccessControl?.ToDebugString(), source.PublicationIdentifier);

			// Repositories are published one after another, not concurrently, and each result
			// joins Attached in repository order.
			foreach (var repository in source.Repositories)
			{
				// publish:

				var ptask = new PublishTask(changeset, repository, actor, source.ContentType)
					.WithPublicationIdentifier(source.PublicationIdentifier)
					.WithAccessControl(source.AccessControl)
					.WithAttachmentSigner(signer)
					.WithAnchors(source.Anchors);

				var presult = await ptask.Start();
				pcsetlocator = ptask.ChangeSetLocator; // last wins

				// add:

				context.AddPublished(presult);
			}

			// implement superseeding: detach any older version of the publication that may be attached
			
			var todetach = PublicationOperations.GetSuperseeded(existing, context.ItemsPublished).ToArray();

			// GetSuperseeded compares the existing set (search hits plus source-listed
			// publications) with this run's attached results.
			Trace(ShowActions, $"M4514-10: found {todetach.Length} publication(s) to detach.");

			// The DetachTask is started even when todetach is empty, so Detached is always set
			// before Result is read.
			context.Detached = await new DetachTask(actor)
				.WithPublications(todetach)
				.Start();
			
			// Reports only this run's attached results with no participant; SendNotification
			// reports per participant instead.
			source.ReportPublication(context.Attached, null);

			// send about publication:

			Trace(Verbose, $"M4532-14: publish {source.Kind} as {actor.UserName}:", source.ManifestToPublish.ToDebugString(), changeset.ToDebugString());

			// send about sharing:

			if(source.ParticipantNotificationRequired)
			{
				// Each notification is a full nested Publish of a Notification manifest, so
				// supersession, audit capture and SendToChannels also run for it.
				context.AddNotifications(await SendSharingNotifications(source, resolver, pubman, signer));
			}

			// send about notification:

			if(source.Kind == ManifestKind.Notification)
			{
				await SendToChannels(source, actor, resolver, pcsetlocator);
			}

			// capture to audit:

			if(pubman != null) 
			{
				// This is where Result is first built, combining detached, attached and
				// notification results; the same object is returned below.
				await CapturePublication(pubman, source, context.Result);
			}
			else
			{
				Warning(ShowWarnings, $"W5104-09: DORLERIA publication {source.PublicationIdentifier.Quote()} manager was NOT informed.");
			}

			// success:

			return context.Result;
		}

		#endregion
		#region Server IO

		/// <summary>
		/// Builds a Notification manifest addressed to a single participant. It copies the source's
		/// description, author, collection and repositories, takes the participant's notifications
		/// as its publications, and stores the source template text under the CollectionTemplate
		/// property.
		/// </summary>
		private static IPublicationSource CreateNotification(IPublicationSource source, SharingParticipant sp)
		{
			// prepare:

			var mb = new DORLERIAManifestBuilder();

			// transfer attributes:

			mb.Description = source.Description;
			mb.Kind = ManifestKind.Notification;
			mb.Author = source.Author;
			mb.MessageIntent = ImplyMessageIntent(source.Kind, sp.Role);
			// The display name falls back from the source name to the message intent, then to the
			// literal "Notification".
			mb.DisplayName = source.DisplayName ?? mb.MessageIntent ?? "Notification";
			mb.Sharing = new SharingGroup().WithParticipant(sp);
			mb.WithCollectionURI(source.CollectionURI);

			mb.WithRepositories(source.Repositories);

			// transfer attachments:

			var prl = source.GetNotifications(sp).ToArray();

			mb.SetPublications(prl);

			// transfer source manifest:

			mb.SetPropertyText("CollectionTemplate", source.ManifestToPublish.Template.ToString());

			// return publication source:

			return mb;
		}

		/// <summary>
		/// The switch has only a default branch, so every kind and role yield "SharingInvitation".
		/// </summary>
		private static string ImplyMessageIntent(ManifestKind kind, SharingRole role)
		{
			string? result;

			switch(kind)
			{
			default:
				result = "SharingInvitation";
				break;
			}

			return result;
		}

		/// <summary>
		/// Publishes the participant's notification with the same resolver, signer and manager. It
		/// reports the outcome against that participant and returns the notification identifier
		/// with its results.
		/// </summary>
		private static async Task<AnnouncementResult> SendNotification(IPublicationSource source, SharingParticipant sp, ICertificateResolver? resolver, IPublicationManager? pubman, ISecurityContext? signer)
		{
			// prepare notification:

			var notification = CreateNotification(source, sp);
			
			Trace(ShowActions, $"M4531-09: notification to {sp.UserName.Quote()} ...");

			// publish:

			var presult = await Publish(notification, resolver, signer: signer, pubman: pubman);

			// prepare response:

			var result = new AnnouncementResult()
			{
				PublicationIdentifier = notification.PublicationIdentifier!,
				Results = presult.Results
			};

			source.ReportPublication(presult, sp);

			return result;
		}

		/// <summary>
		/// Starts all participant notifications at once. Task.WhenAll keeps participant order in
		/// the returned array and faults if any notification fails.
		/// </summary>
		private static async Task<AnnouncementResult[]> SendSharingNotifications(IPublicationSource source, ICertificateResolver? resolver, IPublicationManager? pubman, ISecurityContext? signer)
		{
			// select participants:

			var splist = source.Sharing!.Participants.Where(ShoudNotifyParticipant);

			// get notification tasks:

			var result = await Task.WhenAll(splist.Select(p => SendNotification(source, p, resolver, pubman, signer)));

			// return response:

			return result;
		}

		/// <summary>
		/// Only the user name is inspected; built-in group names return false.
		/// </summary>
		private static bool ShoudNotifyParticipant(SharingParticipant participant)
		{
			bool result;

			if( UserNameValidator.IsBuiltInGroupName(participant.UserName) )
			{
				result = false; // group participants cannot be notified
			}
			else
			{
				result = true;
			}

			return result;
		}
				
		/// <summary>
		/// Gets channel parameters for every participant, including groups, and validates them. It
		/// then creates a publication protection under actor and adds each channel's security
		/// context to it. The protection is pushed to the first repository, then to the rest at
		/// once, and finally one notify task is sent per channel.
		/// </summary>
		private static async Task SendToChannels(IPublicationSource source, ISecurityContext actor, ICertificateResolver? resolver, IStreamLocator? pcsetlocator)
		{
			// get channels:

			var splist = source.Sharing!.Participants;

			// Channel lookups run concurrently, and the resulting array keeps participant order.
			var cplist = await Task.WhenAll(splist.Select(sp => ChannelManager.GetChannelParameters(sp.UserName, resolver)));

			cplist = CheckChannelParameters(cplist).ToArray();

			// send:

			Trace(Verbose, $"R4993-26: send advice to {cplist.Length} channel(s) ...", cplist.ToDebugString());

			var cysource = new CryptogramSource();

			var contentrepos = source.Repositories; // backed by publication
			var secrepos = contentrepos; // can attachment-copy IF shorter lifecycle, can circumvent seals & time-stamp IF load available

			// initialize protection for channels:

			var pp = DORLERIASecurityOperations.CreatePublicationProtection(actor); // use actor context for identifier & channel participants
			
			await pp.AddParticipants(cplist.Select(cp => cp.Security!).ToArray());

			// push to local repository:
		
			var first = secrepos.First(); // push to local repo first -- repos must be the same for all cps

			// The first push must finish before the others because it returns the content key.
			// First() throws InvalidOperationException when the source has no repositories.
			cysource.ContentKey = await pp.Push(first); // capture content key

			// push to remote repositories:

			await Task.WhenAll(secrepos.Skip(1).Select(r => pp.Push(r)));

			// activate notify tasks:

			var routedlocator = pcsetlocator!.WithRepositories(source.Repositories);

			// Every channel is attempted. SendToChannel wraps each failure in
			// ChannelAdviceException, and awaiting WhenAll rethrows the first of them.
			await Task.WhenAll
			(
				from cp in cplist select SendToChannel(source, actor, resolver, cp, routedlocator, pp)
			); 
		}

		/// <summary>
		/// Valid channels are kept. Invalid ones are either warned about and dropped, or collected
		/// and thrown together after the loop. For example, with three channels, the second lacking
		/// repositories and the ignore flag off, an AggregateException is thrown and no channel is
		/// advised.
		/// </summary>
		private static IEnumerable<ChannelParameters> CheckChannelParameters(IEnumerable<ChannelParameters> cplist)
		{
			var messages = null as List<Exception>;
			var result = new List<ChannelParameters>();

			// check each individual item:

			foreach (var cp in cplist)
			{
				var cpmessages = new List<Exception>();

				if(CheckChannelParameters(cp, ref cpmessages))
				{
					result.Add(cp);
				}
				else if(IgnoreInvalidChannels)
				{
					Warning(true, $"W5030-14: channel {cp.Security?.UserName.Quote()} parameters validation failed, ignored.", cpmessages.Cast<object>().ToArray());
				} 
				else
				{
					messages ??= new();

					messages.Add(new ChannelValidationException($"E5030-14: channel {cp.Security?.UserName.Quote()} parameters validation failed.", cpmessages.CombineToOne()));
				}
			}

			// check integrity:

			if(messages != null)
			{
				throw new AggregateException("E5030-15: channel parameters validation failed.", messages.CombineToOne());
			}

			// return response:

			return result;
		}

		/// <summary>
		/// Both checks run without short-circuit, so a channel lacking both repositories and
		/// security adds two exceptions to messages.
		/// </summary>
		private static bool CheckChannelParameters(ChannelParameters cp, ref List<Exception> messages)
		{
			bool result = true;

			// check repository:

			if(!cp.Repositories.Any())
			{
				messages.Add(new RepositoryMissingException("E5030-12: repository specification required."));

				result = false;
			}

			// check security:

			if(cp.Security == null)
			{
				messages.Add(new RepositoryMissingException("E5030-13: security unavailable."));

				result = false;
			}

			return result;
		}

		/// <summary>
		/// Runs one ChannelNotifyTask for a channel, carrying the source's publication identifier
		/// and the shared protection.
		/// </summary>
		private static async Task SendToChannel(	
				   IPublicationSource					source, 
				   ISecurityContext						actor, 
				   ICertificateResolver?				resolver, 
				   ChannelParameters					cp, 
				   IStreamLocator						locator,
				   IPublicationProtection				pp
				   )
		{
			// validate:

			var username = cp.Security!.UserName;

			try
			{
				Trace(Verbose, $"M4999-03: user {username.Quote()} publication {source.PublicationIdentifier.Quote()} channel advice:", (cp, pp.KeyIdentifier).ToDebugString());

				// create & start notify task:

				var notify = new ChannelNotifyTask(cp, actor, locator, pp)
				{
					PublicationIdentifier = source.PublicationIdentifier
				};

				var presult = await notify.Start();

				// done:

				Trace( Verbose, $"M5001-07: user {username.Quote()} advice submitted.", (cp, pp.KeyIdentifier, presult).ToDebugString() );
			}
			catch(Exception ex)
			{
				// The warning is logged only in verbose mode, but the wrapped exception is always
				// thrown.
				Warning( Verbose, $"E5030-01: user {username.Quote()} advice failed:", ex );

				throw new ChannelAdviceException($"E5030-01: user {username.Quote()} advice submission failed.", ex);
			}
		}

		#endregion
		#region Auxiliary methods

		/// <summary>
		/// Skips everything for an invalid identifier. Otherwise it reports a Publish event for the
		/// publication, a Publish event for its collection, and a Notify event per announcement,
		/// awaiting each report in turn.
		/// </summary>
		private static async Task CapturePublication(IPublicationManager pubman, IPublicationSource source, PublicationResultCollection result)
		{
			// get basic attributes:

			var pubid = source.PublicationIdentifier!;

			// validate:

			if(!PublicationOperations.IsValidPublicationIdentifier(pubid))
			{
				Warning(true, $"W5106-04: publication-identifier missing, not capturing.", source.ManifestToPublish.ToDebugString());

				return;
			}

			var announcements = result.Notifications ?? Enumerable.Empty<AnnouncementResult>();
			var colluri = source.CollectionURI;

			// report pubman:

			var p = new PublicationReportParameters()
			{
				Actor				= source.Author?.UserName,
				PublicationResults	= result.Results,
				Timestamp			= source.PublicationDate,
				ManifestKind		= source.Kind,
				DisplayName			= source.DisplayName,
				Description			= source.Description,
				References			= announcements.Select(a => new PublicationReference { PublicationIdentifier = a.PublicationIdentifier, Relation = "AnnouncedBy"}).ToList()
			};

			// The References list is created in the initializer above, so these appends extend it
			// after the AnnouncedBy entries.
			if(colluri != null) p.References.Add(new PublicationReference { PublicationIdentifier = colluri, Relation = "CollectionPublished"});
			if(source.References != null) p.References.AddRange(source.References);

			await pubman.Report(pubid, PublicationEventKind.Publish, p);

			// report collection:

			if(colluri != null && Enum.TryParse<ManifestKind>(source.CollectionTemplate, out var colkind))
			{
				p = new PublicationReportParameters()
				{
					Actor				= source.Author?.UserName,
					Timestamp			= source.PublicationDate,
					ManifestKind		= colkind,
					DisplayName			= source.DisplayName,
					Description			= source.Description,
					References			= new() { new() { PublicationIdentifier = pubid, Relation = "PublishedBy" } }
				};

				await pubman.Report(colluri, PublicationEventKind.Publish, p);
			}

			// report notifications:

			foreach (var an in announcements)
			{
				p = new PublicationReportParameters()
				{
					Actor				= source.Author?.UserName,
					PublicationResults	= an.Results,
					ManifestKind		= ManifestKind.Notification,
					Timestamp			= source.PublicationDate,
					References			= new() { new() { PublicationIdentifier = pubid, Relation = "Announcing" } }
				};

				await pubman.Report(an.PublicationIdentifier, PublicationEventKind.Notify, p);
			}
		}

		/// <summary>
		/// Maps the sharing group onto the collection using the author and the first repository.
		/// First() throws when there are no repositories.
		/// </summary>
		private static async Task ApplyCollectionSecurity(IPublicationSource source, ICertificateResolver? resolver, IManifestCache? cache)
		{
			if(source.HasCollectionSecurity && source.Sharing is SharingGroup sgroup)
			{
				// create mapper:

				var gmapper = new GroupSecurityMapper
				{	
					Actor				= source.Author!,
					CollectionURI		= source.ManifestToPublish.CollectionURI!,
					ManifestCache		= cache,
					Resolver			= resolver,
					Repository			= source.Repositories.First()
				};
				
				Trace(Verbose, $"M4538-10: collection {gmapper.CollectionURI} apply security:", (gmapper.CollectionURI, source.Author!.UserName).ToDebugString(), sgroup.ToDebugString());

				// apply group:

				await gmapper.Apply(sgroup);
			}
		}

		/// <summary>
		/// Returns search hits followed by the source's listed publications; nothing removes
		/// duplicates between the two.
		/// </summary>
		private static async Task<PublicationResult[]> QueryExistingPublications(IPublicationSource source, ISecurityContext? actor = null)
		{
			// query existing:

			var existing = (await source.Query(actor: actor)).ToArray();

			existing = existing.Concat(source.Publications).ToArray();

			// return result:

			return existing;
		}

		/// <summary>
		/// Returns true only if some signature belongs to security's user and the cached entry
		/// carries a publication key equal to pubkey. For example, a record signed by another user
		/// is rejected before the cache is consulted.
		/// </summary>
		private static bool MatchPublication(byte[] pubkey, PublicationRecord p, ISecurityContext security)
		{
			bool result = false;

			// check author:

			if(p.Signatures?.Any(s => s.UserName == security.UserName) == true)
			{
				// retrieve entry:

				var entry = PublicationCache.Lookup(p);

				// check null:

				if(entry?.Header.PublicationKey is byte[] prikey)
				{
					// match entry:

					result = ByteArrayComparer.CompareS(pubkey, prikey) == 0;
				}
			}

			// return result:

			return result;
		}

		/// <summary>
		/// Only constructs a SimpleRepositoryAccessContext around the security context; no checks
		/// are made.
		/// </summary>
		private static IRepositoryAccessContext ValidateRepositoryAccessContext(ISecurityContext security)
		{
			return new SimpleRepositoryAccessContext(security);
		}

		/// <summary>
		/// Precedence is the explicit context, then the source author. If both are null, an
		/// ArgumentException is thrown.
		/// </summary>
		private static ISecurityContext ValidateSecurity(IPublicationSource source, ISecurityContext? security = null)
		{
			return 
				security ??
				source.Author ??
				throw new ArgumentException("E4513-15: security required.");
		}

		#endregion
	}
}
