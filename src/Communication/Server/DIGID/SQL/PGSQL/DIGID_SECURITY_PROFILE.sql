create table DIGID_SECURITY_PROFILE (
    ID serial primary key,
    ProfileName text not null unique,
    ProfileData text null,
    T0 timestamp not null default (now() at time zone 'utc')
)
