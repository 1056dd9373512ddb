-- Attachments captured by a master.
create table CUBE_ATTACHMENT_MASTER (
    AttachmentID integer not null,
    MasterID integer not null,
    CapturedTime timestamp not null,
    primary key (AttachmentID, MasterID)
)
