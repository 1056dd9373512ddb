-- A stream locator (UTF-8 bytes of its source string) by its SHA-256, and the content it holds.
create table DORLERIA_STREAM_LOCATOR (
    LocatorID serial primary key,
    LocatorDigest bytea not null unique,
    StreamLocator bytea not null,
    ContentID integer not null references DORLERIA_CONTENT(ContentID)
)
