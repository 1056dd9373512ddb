create table DIGID_ACCEPTOR_INVITER_PREFERENCES (
    ID serial primary key,
    Acceptor text not null,
    Inviter text not null,
    PreferenceKey text not null,
    PreferenceData text null,
    T0 bigint not null,
    T1 bigint not null,
    unique (Acceptor, Inviter, PreferenceKey)
)
