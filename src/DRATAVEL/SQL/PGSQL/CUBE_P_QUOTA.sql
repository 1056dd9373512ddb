create function CUBE_P_QUOTA(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AffectedUserName" text default null, "UserNameRestriction" text default null,
  "CapacityRequested" bigint default null, "QuotaRequested" bigint default null,
  "VoucherCode" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_voucherid integer;
  v_restriction text;
  v_affected text := coalesce(nullif("AffectedUserName", ''), "UserName");
begin
  if "Action" in ('Create', 'VoucherSetup') then
    -- a voucher of the code, for the restricted user or anyone
    insert into CUBE_VOUCHER_STATUS (VoucherCode, UserNameRestriction, QuotaLimit, CapacityLimit, CreatedBy, CreatedTime)
      values ("VoucherCode", coalesce("UserNameRestriction", nullif("AffectedUserName", '')), coalesce("QuotaRequested", 0),
        coalesce("CapacityRequested", 0), "UserName", "Timestamp")
      on conflict (VoucherCode) do nothing
      returning VoucherID into v_voucherid;
    if v_voucherid is null then
      open r for select 900, 'E4959-03: voucher ' || coalesce("VoucherCode", 'null') || ' exists.';
      return next r;
      return;
    end if;
  elsif "Action" = 'VoucherInquiry' and "VoucherCode" is null then
    -- without a code: the affected user's own figures (the storage utilization summary)
    open r for select 130 as "RecordType", 0 as "VoucherID", u.ActiveQuota + u.AssertedQuota as "QuotaLimit",
        u.BSPurchased as "CapacityLimit",
        (select coalesce(sum(QuotaPurchased), 0)::bigint from CUBE_USER_VOUCHER where UserName = v_affected) as "QuotaPurchased",
        u.BSPurchased as "CapacityPurchased",
        (select coalesce(sum(QuotaUsed), 0)::bigint from CUBE_USER_VOUCHER where UserName = v_affected) as "QuotaUsed",
        u.BSUsed as "CapacityUsed"
      from CUBE_USER u where u.UserName = v_affected;
    return next r;
    return;
  elsif "Action" in ('VoucherPush', 'VoucherInquiry') then
    select VoucherID, UserNameRestriction into v_voucherid, v_restriction from CUBE_VOUCHER_STATUS where VoucherCode = "VoucherCode";
    if v_voucherid is null or v_restriction <> v_affected then
      open r for select 900, 'E4959-04: voucher ' || coalesce("VoucherCode", 'null') || ' unknown.';
      return next r;
      return;
    end if;
    if "Action" = 'VoucherPush' then
      -- a voucher is redeemed once, for the affected user
      if exists (select 1 from CUBE_USER_VOUCHER where VoucherID = v_voucherid) then
        open r for select 900, 'E4959-05: voucher ' || "VoucherCode" || ' was redeemed.';
        return next r;
        return;
      end if;
      insert into CUBE_USER_VOUCHER (VoucherID, UserName, QuotaPurchased, CapacityPurchased, CreatedTime)
        select VoucherID, v_affected, QuotaLimit, CapacityLimit, "Timestamp" from CUBE_VOUCHER_STATUS where VoucherID = v_voucherid;
      insert into CUBE_USER (UserName, CreatedTime) values (v_affected, "Timestamp") on conflict (UserName) do nothing;
      update CUBE_USER u set BSPurchased = (select coalesce(sum(CapacityPurchased), 0) from CUBE_USER_VOUCHER where UserName = v_affected),
          ActiveQuota = u.AssertedQuota + (select coalesce(sum(QuotaPurchased), 0) from CUBE_USER_VOUCHER where UserName = v_affected)
        where u.UserName = v_affected;
    end if;
  elsif "Action" is distinct from 'VoucherOptions' then
    open r for select 900, 'E4959-06: CUBE_P_QUOTA action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
    return;
  end if;
  -- VoucherStatus (130) by name: the voucher's limits and what the affected user bought and uses;
  -- VoucherOptions lists the vouchers the user may still redeem
  open r for select 130 as "RecordType", v.VoucherID as "VoucherID", v.QuotaLimit as "QuotaLimit", v.CapacityLimit as "CapacityLimit",
      (select coalesce(sum(QuotaPurchased), 0)::bigint from CUBE_USER_VOUCHER where UserName = v_affected) as "QuotaPurchased",
      (select coalesce(sum(CapacityPurchased), 0)::bigint from CUBE_USER_VOUCHER where UserName = v_affected) as "CapacityPurchased",
      (select coalesce(sum(QuotaUsed), 0)::bigint from CUBE_USER_VOUCHER where UserName = v_affected) as "QuotaUsed",
      (select coalesce(sum(CapacityUsed), 0)::bigint from CUBE_USER_VOUCHER where UserName = v_affected) as "CapacityUsed"
    from CUBE_VOUCHER_STATUS v
    where v.VoucherID = v_voucherid
      or ("Action" = 'VoucherOptions' and (v.UserNameRestriction is null or v.UserNameRestriction = v_affected)
        and not exists (select 1 from CUBE_USER_VOUCHER x where x.VoucherID = v.VoucherID))
    order by v.VoucherID;
  return next r;
end $$
