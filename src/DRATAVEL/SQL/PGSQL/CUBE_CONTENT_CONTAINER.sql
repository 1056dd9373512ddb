-- A place where content streams are kept (Kind 1: local stream repository).
create table CUBE_CONTENT_CONTAINER (
    ContainerID serial primary key,
    ContainerURI text not null unique,
    Kind integer not null,
    CreatedTime timestamp not null
)
