-- A repository by its URI; "." is the collection's default (local) repository.
create table DORLERIA_REPOSITORY (
    RepositoryID serial primary key,
    RepositoryURI text not null unique,
    CreatedTime timestamp not null
)
