create table DIGID_SERVICE_PERMISSION (
    ID serial primary key,
    SubjectName text not null,
    ServiceName text not null,
    RequestorName text not null,
    Scopes text not null,
    T0 timestamp not null,
    T1 timestamp not null,
    unique (SubjectName, ServiceName, RequestorName)
)
