-- Which anchor's attachment refers to a content (ContentBinding, 114).
create table CUBE_CONTENT_BINDING (
    ContentID integer not null references CUBE_CONTENT(ContentID),
    AnchorID integer not null references CUBE_ANCHOR(AnchorID),
    AttachmentID integer not null,
    CreatedTime timestamp not null,
    primary key (ContentID, AttachmentID)
)
