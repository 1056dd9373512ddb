create table DIGID_PROMOTION_VOUCHER (
    ID serial primary key,
    UserName text not null,
    DomainName text not null,
    Repository text not null,
    VoucherCode text not null,
    T0 timestamp not null,
    unique (UserName, Repository)
)
