-- A voucher: the quota and capacity it grants (VoucherStatus, 130).
create table CUBE_VOUCHER_STATUS (
    VoucherID serial primary key,
    VoucherCode varchar(256) not null unique,
    UserNameRestriction varchar(256) null,
    QuotaLimit bigint not null default 0,
    CapacityLimit bigint not null default 0,
    CreatedBy varchar(256) null,
    CreatedTime timestamp not null
)
