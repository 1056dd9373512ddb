/*
 * Reports a collection's security and its group security, and can change the group. Parse fills
 * the path, flags and participant list. ExecuteAsync opens the collection and prints its key and
 * participants through InquireCollectionSecurity. It then reads the group status through
 * InquireGroupSecurity, which may first create the quorum when "-c" was given. When participants
 * were listed or "-p-" was given, the mapper kept in GroupStatus applies a new sharing group, and
 * PrintGroupStatus lists the certificates from the latest status.
 */
using DORLERIA.Collections;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DORLERIA.Security.Groups;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using Security.Context;

namespace DORLERIA.Shell.Model
{
	/// <summary>
	/// Shell command that shows a collection's security and its group security, and can create the
	/// group quorum or apply a participant set.
	/// </summary>
	[CommandName("collection-security", "colsec")]
	public class CollectionSecurityInstruction : InstructionModelAsync
	{
		public bool CreateIf { get; set; }
		public bool ForceApply { get; set; }
		public PathSpecModel Path { get; set; }
		/// <summary>
		/// Created empty in the constructor so Parse can append to it directly.
		/// </summary>
		public List<SharingParticipant> Participants { get; }

		public static CollectionSecurityInstruction Parse(IEnumerable<string> tokens)
		{
			// State 1 reads options and the path; state 2 takes exactly one token as a participant
			// and then returns to state 1. A trailing "-p" adds nothing and raises no error.
			var state = 1;
			var instruction = new CollectionSecurityInstruction();

			foreach (var token in tokens)
			{
				if (1 == state)
				{
					if (token.StartsWith("-"))
					{
						switch (token)
						{
							// "-p" consumes the next token as a participant with the Publisher
							// role.
							case "-p":
								state = 2;
								break;
							// "-p-" applies the group even without participants, leaving the
							// caller as sole administrator.
							case "-p-":
								instruction.ForceApply = true;
								break;
							case "-c":
								instruction.CreateIf = true;
								break;
							case "-v":
								instruction.Verbose = true;
								break;
							default:
								throw new ArgumentException($"E5145-06: option {token.Quote()} unsupported.");
						}
					}
					else
					{
						// Only one path is allowed; a second non-option token raises E4948-05.
						if (instruction.Path == null)
						{
							instruction.Path = new PathSpecModel(token, false);
						}
						else
						{
							throw new ArgumentException($"E4948-05: path was already specified.");
						}
					}
				}
				else if (2 == state)
				{
					instruction.Participants.Add(new SharingParticipant(token, SharingRole.Publisher));
					state = 1;
				}
			}

			return instruction;
		}

		public CollectionSecurityInstruction()
		{
			this.Participants = new();
		}

        /// <summary>
        /// Pairs the mapper with its latest status so ExecuteAsync can apply a group through the
        /// same mapper that reported it.
        /// </summary>
        class GroupStatus
        {
            public GroupSecurityMapper Mapper;
            public GroupSecurityStatus Status;
        }

		public override async Task ExecuteAsync(IInstructionContext ic)
		{
			// Unlike the parser, execution needs a path; no default collection is chosen.
			Check(Path != null, "E5145-07: collection path required.");

			var entry = ic.Collections.OpenCollection(Path.Segments, false);

			Check(entry != null, "E5145-09: collection not found.");

			var actor = ic.GetSecurity();
			await this.InquireCollectionSecurity(ic, entry, actor);
			var group = await this.InquireGroupSecurity(ic, entry, actor);

			// The applied group always includes the caller as Administrator plus all listed
			// participants.
			if (Participants.Any() || ForceApply)
            {
				var sg = new SharingGroup()
					.WithParticipant(actor.UserName, SharingRole.Administrator).WithParticipants(Participants);

				Trace(true, $"M5146-10: apply group security:", sg.ToDebugString());
				await group.Mapper.Apply(sg);
				// InquireGroupSecurity always builds this mapper as a DORLERIAGroupSecurityMapper,
				// so the cast holds. The status is read again so the printed list shows the
				// applied group.
				group.Status = await ((DORLERIAGroupSecurityMapper)group.Mapper).GetStatus();
			}

			this.PrintGroupStatus(ic, group);
		}

		private void PrintGroupStatus(IInstructionContext ic, GroupStatus group)
		{
			var status = group.Status;

			ic.Print("D5146-08: group " + status.Anchor.To20String() + " security available.");

			foreach (var cert in status.Certificates)
			{
				// One row per certificate with three columns separated by "|": user name padded to
				// 50, publication time to the minute, and the role list.
				ic.Print($"D5146-09: {$"{cert.UserName,-50}|{cert.PublicationTime.ToString("yyyy-MM-dd HH:mm")}|{cert.Roles.ToSeparatorList()}"}");
			}
		}

		private async Task<GroupStatus> InquireGroupSecurity(IInstructionContext ic, ICollectionManagerEntry entry, ISecurityContext actor)
		{
			var isretry = false;
			var gmap = new DORLERIAGroupSecurityMapper(ic.Collections, entry.CollectionURI, entry.MasterRepository, actor);
            GroupSecurityStatus status;

            // Loops at most twice: a missing quorum is created once with "-c" and the status is
            // read again; otherwise the missing quorum is only reported.
            while (true)
            {
				status = await gmap.GetStatus();

                if (status.Quorum != null)
                {
					Trace(true, "M5146-02: group quorum available.");
					break;
                }

				// Trace with "-c" and no quorum: the first pass applies a single-administrator
				// group and sets isretry. If the second read still shows no quorum, the loop
				// reports it and stops.
				if (isretry || !this.CreateIf)
				{
                    ic.Print("M5146-04: group quorum NOT available.");
					break;
				}

                var sg = new SharingGroup();

				sg.WithParticipant(actor.UserName, SharingRole.Administrator);
				await gmap.Apply(sg);

				ic.Print("M5146-05: group quorum created.");
				isretry = true;
            }

			// The status is returned even when the quorum is missing, and the caller prints it
			// either way.
			var result = new GroupStatus();

			result.Mapper = gmap;
			result.Status = status;

			return result;
		}

		private async Task InquireCollectionSecurity(IInstructionContext ic, ICollectionManagerEntry entry, ISecurityContext actor)
		{
			var args = new CollectionSecurityParameters();

			args.CollectionURI = entry.CollectionURI;
			args.Repository = entry.MasterRepository;
			args.Actor = actor;

			var colsec = await DORLERIASecurityOperations.AcquireCollectionSecurity(args);

			// Prints the protection key identifier and algorithm, then the whole security object
			// as text.
			ic.Print($"D5145-10: CPK:             {colsec.CPK.KeyIdentifier.To20String()}");
			ic.Print($"D5145-10: Algorithm:       {colsec.CPK.ProtectionAlgorithm.SQLIDQuote()}");
			ic.Print($"D5145-11: Implementation:  [{colsec}].");

			foreach (var p in colsec.Participants)
			{
				// An asterisk marks participants that have security data attached.
				ic.Print($"D5145-12: {$"{(p.Security == null ? " " : "*")}|{p.UserName,-40}"}");
			}
		}

	}
}
