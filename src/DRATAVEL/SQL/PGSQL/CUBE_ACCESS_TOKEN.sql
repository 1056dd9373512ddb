-- An access token: requested with its verifier, then fetched (verify) and used as bearer (check).
create table CUBE_ACCESS_TOKEN (
    AccessToken varchar(256) primary key,
    Verifier bytea not null unique,
    SessionIdentifier varchar(256) not null,
    UserName varchar(256) not null,
    KeyIdentifier varchar(256) null,
    ClientIP varchar(64) null,
    CreatedTime timestamp not null,
    VerifiedTime timestamp null,
    Expires timestamp not null
)
