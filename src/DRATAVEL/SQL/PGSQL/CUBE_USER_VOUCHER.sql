-- A voucher redeemed by a user, with what it bought and what is used of it.
create table CUBE_USER_VOUCHER (
    VoucherID integer not null references CUBE_VOUCHER_STATUS(VoucherID),
    UserName varchar(256) not null,
    QuotaPurchased bigint not null default 0,
    CapacityPurchased bigint not null default 0,
    QuotaUsed bigint not null default 0,
    CapacityUsed bigint not null default 0,
    CreatedTime timestamp not null,
    primary key (VoucherID, UserName)
)
