create function DIGID_P_VoucherPromotionControl("Action" text default null, "Timestamp" timestamp default null, "UserName" text default null,
  "DomainName" text default null, "Repository" text default null, "VoucherCode" text default null)
returns void language plpgsql as $$
-- promote: the voucher code of the repository is handed to the user (replacing an earlier one);
-- withdraw: it is taken back.
begin
  if "Action" = 'promote' then
    insert into DIGID_PROMOTION_VOUCHER(UserName, DomainName, Repository, VoucherCode, T0)
      values ("UserName", lower("DomainName"), "Repository", "VoucherCode", coalesce("Timestamp", now() at time zone 'utc'))
      on conflict (UserName, Repository) do update set VoucherCode = excluded.VoucherCode, DomainName = excluded.DomainName, T0 = excluded.T0;
  elsif "Action" = 'withdraw' then
    delete from DIGID_PROMOTION_VOUCHER where UserName = "UserName" and Repository = "Repository";
  else
    raise exception 'E4997-07: voucher promotion action % was not supported.', coalesce('[' || "Action" || ']', 'null');
  end if;
end $$
