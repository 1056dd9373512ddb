-- Who may read an attachment (AttachmentAccessSet, RW_AccessControl).
create table CUBE_ATTACHMENT_ACCESS (
    AttachmentID integer not null references CUBE_ATTACHMENT(AttachmentID),
    UserName varchar(256) not null,
    Privilege integer not null,
    CreatedTime timestamp not null,
    RTS timestamp not null,
    primary key (AttachmentID, UserName)
)
