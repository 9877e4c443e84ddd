-- Tables that BarCheck reads.

-- Discount barcode ranges and the rate key each range gives.
create table if not exists dsrange (
  starting_range varchar(20),
  ending_range varchar(20),
  ratekey_id integer
);

-- Rate keys; key_type indexes the type names in fMain.
create table if not exists ratekey (
  shortcut_key integer,
  name varchar(50),
  key_type integer,
  key_value double precision
);

-- Issued barcodes; status 0 is not used.
create table if not exists tickinv (
  barcode varchar(20),
  in_date timestamp,
  status integer,
  out_date timestamp,
  takerid integer,
  used_count integer
);
