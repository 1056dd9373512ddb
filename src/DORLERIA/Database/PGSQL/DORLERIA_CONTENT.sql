-- A content stream by its key (digest); Content holds what the database itself stores (Repository_PUT).
create table DORLERIA_CONTENT (
    ContentID serial primary key,
    ContentKey bytea not null unique,
    ContentLength bigint null,
    Content bytea null,
    CreatedTime timestamp not null
)
