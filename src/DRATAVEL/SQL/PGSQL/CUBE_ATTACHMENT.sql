-- An attachment of an anchor (AttachResult, 101); Content holds an inline content.
create table CUBE_ATTACHMENT (
    AttachmentID serial primary key,
    AttachmentKey bytea not null unique,
    AttachmentKey20 varchar(40) not null,
    AnchorID integer not null references CUBE_ANCHOR(AnchorID),
    ContentID integer null references CUBE_CONTENT(ContentID),
    ContentKey bytea null,
    ContentLength bigint null,
    ContentType text not null,
    ContentIndex text not null,
    Content bytea null,
    UserName varchar(256) not null,
    Disposition integer not null default 0,
    InsertTime timestamp not null,
    UpdateTime timestamp not null,
    DeleteTime timestamp null,
    Expires timestamp null,
    RTS timestamp not null
)
