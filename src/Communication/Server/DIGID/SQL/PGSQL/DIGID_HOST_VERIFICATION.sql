create table DIGID_HOST_VERIFICATION (
    ID serial primary key,
    NameRequested text not null,
    ClientNonce text not null,
    ServiceURL text null,
    VerificationCode text not null,
    TokenID integer not null references DIGID_SERVICE_ACCESS_TOKEN(ID),
    Disposition integer not null default 0,
    T0 timestamp not null,
    T1 timestamp null
)
