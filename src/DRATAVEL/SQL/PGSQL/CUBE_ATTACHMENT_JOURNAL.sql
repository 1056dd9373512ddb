-- What was done to an attachment, by whom and when.
create table CUBE_ATTACHMENT_JOURNAL (
    JournalID serial primary key,
    AttachmentID integer not null,
    Action varchar(64) not null,
    UserName varchar(256) not null,
    CreatedTime timestamp not null
)
