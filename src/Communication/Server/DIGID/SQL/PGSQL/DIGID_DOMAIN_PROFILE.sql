create table DIGID_DOMAIN_PROFILE (
    ID serial primary key,
    DomainName text not null unique,
    OrganizationName text null,
    RepositoryURIs text null,
    DefaultRepositoryURIs text null,
    RepositoryOptions integer null,
    T0 timestamp not null
)
