-- Group membership (GroupMemberResult, 121); MemberName may itself be a group.
create table CUBE_USER_GROUP (
    GroupURI varchar(256) not null,
    MemberName varchar(256) not null,
    RoleName varchar(256) null,
    SignerName varchar(256) null,
    Evidence bytea null,
    NotBefore timestamp null,
    NotAfter timestamp null,
    CreatedTime timestamp not null,
    primary key (GroupURI, MemberName)
)
