-- A user who wrote change-sets or registered collections.
create table DORLERIA_USER (
    UserID serial primary key,
    UserName text not null unique,
    CreatedTime timestamp not null
)
