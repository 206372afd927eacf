-- The web ordering site's database, for PostgreSQL 15 behind the SQL Server stand-in (stubs/SqlServerStandIn).
-- Schema dbo: tables, row-version triggers, views. Loaded by psql in file-name order into database weborder.
-- Row-version columns (x_timestamp) are bigints taken from one sequence on every insert and update, as SQL Server's rowversion.

create schema if not exists dbo;
do $$ begin execute format('alter database %I set search_path = dbo, public', current_database()); end $$;
set search_path = dbo, public;

create sequence dbo.row_version;

create function dbo.trg_row_version() returns trigger language plpgsql as $$
begin
    new := jsonb_populate_record(new, jsonb_build_object(tg_argv[0], nextval('dbo.row_version')));
    return new;
end $$;

create table dbo.configuration (
    conf_id serial primary key,
    conf_name varchar(100) not null,
    conf_value text,
    conf_caption varchar(200) not null default '',
    conf_company_id int not null default 0,
    conf_role_id int not null default 1,
    conf_timestamp bigint,
    unique (conf_name, conf_company_id, conf_role_id)
);

create table dbo.wo_user_configuration (
    wuc_id int primary key,
    wuc_caption varchar(200) not null default '',
    wuc_value text,
    wuc_type varchar(3) not null default 'C',           -- C setting, M mobile menu
    wuc_affect_detail_table int not null default 0,       -- 1 = the value is per user in wo_user_configuration_detail
    wuc_active int not null default 1,
    wuc_mobile_position numeric(18,2) not null default 0,
    wuc_mobile_url varchar(200) not null default '',
    wuc_mobile_url_argument varchar(200) not null default '',
    wuc_mobile_home_screen boolean not null default false,
    wuc_mobile_screen_landscape boolean not null default false,
    wuc_mobile_parent_id int not null default 0,
    wuc_mobile_user_types varchar(50) not null default ''  -- comma list of C, R, RCM
);

create table dbo.wo_user_configuration_detail (
    wucd_id serial primary key,
    wucd_wuc_id int not null references dbo.wo_user_configuration,
    wucd_user_id int not null,
    wucd_value text,
    unique (wucd_wuc_id, wucd_user_id)
);

create table dbo.web_lov_framework_detail (
    wlfd_id int primary key,
    wlfd_caption varchar(100) not null default '',
    wlfd_active boolean not null default true
);

create table dbo.registration_master (
    rm_customerid bigint primary key,
    rm_data text,
    rm_created_date timestamp not null default localtimestamp
);

create table dbo.company_master (
    cmp_id int primary key,
    cmp_name varchar(100) not null,
    cmp_shortname varchar(20) not null default '',
    cmp_address varchar(300) not null default '',
    cmp_street varchar(100) not null default '',
    cmp_place varchar(100) not null default '',
    cmp_city varchar(100) not null default '',
    cmp_pincode varchar(10) not null default '',
    cmp_mobileno varchar(20) not null default '',
    cmp_officephone1 varchar(20) not null default '',
    cmp_email varchar(100) not null default '',
    cmp_upi_id varchar(100) not null default ''
);

create table dbo.financialyear_details (
    fyd_companyid int not null references dbo.company_master,
    fyd_tranyear varchar(10) not null,
    fyd_startdate timestamp not null,
    fyd_enddate timestamp not null,
    fyd_issubmitted int not null default 0,
    fyd_isdefault int not null default 0,
    primary key (fyd_companyid, fyd_tranyear)
);

create table dbo.crm_customer_webserver_setting_detail (
    ccwsd_id serial primary key,
    ccwsd_ccwsh_id int not null default 0,
    ccwsd_crm_id bigint not null default 0,
    ccwsd_crm_cust_code bigint not null default 0,
    ccwsd_local_server boolean not null default false,
    ccwsd_database_name varchar(100) not null default '',
    ccwsd_sql_server varchar(100) not null default '',
    ccwsd_sql_instance varchar(100) not null default '',
    ccwsd_sql_port varchar(10) not null default '',
    ccwsd_sql_user varchar(200) not null default '',
    ccwsd_sql_password varchar(200) not null default '',
    ccwsd_main_url varchar(200) not null default '',
    ccwsd_service_url varchar(200) not null default '',
    ccwsd_active boolean not null default true,
    ccwsd_display_company_name varchar(100) not null default '',
    ccwsd_display_street varchar(100) not null default '',
    ccwsd_display_place varchar(100) not null default '',
    ccwsd_display_city varchar(100) not null default '',
    ccwsd_display_pincode varchar(10) not null default '',
    ccwsd_display_mobile varchar(20) not null default '',
    ccwsd_display_phone varchar(20) not null default '',
    ccwsd_display_only_in_login boolean not null default false
);

create table dbo.area_master (
    area_code int primary key,
    area_name varchar(100) not null,
    area_pincode varchar(10) not null default '',
    area_companyid int not null default 0,
    area_cityid int not null default 0,
    area_districtid int not null default 0,
    area_stateid int not null default 0,
    area_countryid int not null default 0,
    area_type int not null default 0,
    area_timestamp bigint
);

create table dbo.rep_master (
    rep_code int primary key,
    rep_name varchar(100) not null,
    rep_mobile varchar(20) not null default '',
    rep_accesscompany varchar(50) not null default '',   -- comma list of company ids
    rep_mapcustonly boolean not null default false,      -- sees only the customers mapped to him
    rep_birthday date,
    rep_maxallowratepre numeric(18,2) not null default 0,
    rep_web_username varchar(50),
    rep_web_password varchar(50),
    rep_web_active boolean not null default true,
    rep_timestamp bigint
);

create table dbo.customer_master (
    cus_code int primary key,
    cus_name varchar(100) not null,
    cus_alternatecode varchar(20) not null default '',
    cus_street varchar(100) not null default '',
    cus_address varchar(100) not null default '',
    cus_place varchar(100) not null default '',
    cus_pin varchar(10) not null default '',
    cus_mobile varchar(20) not null default '',
    cus_officephone1 varchar(20) not null default '',
    cus_companyid int not null references dbo.company_master,
    cus_repcode int not null default 0,
    cus_areacode int not null default 0,
    cus_mfrcode int not null default 0,
    cus_crlimit numeric(18,2) not null default 0,
    cus_crdays int not null default 0,
    cus_minorderamount numeric(18,2) not null default 0,
    cus_webshowoffer boolean not null default true,
    cus_activemode int not null default 1,
    cus_outstand_amount numeric(18,2) not null default 0,  -- kept by the outstanding_detail trigger
    cus_outstand_bill_count int not null default 0,
    cus_web_username varchar(50),
    cus_web_password varchar(50),
    cus_web_active boolean not null default true,
    cus_timestamp bigint
);

create table dbo.tax_master (
    tax_code int primary key,
    tax_name varchar(50) not null,
    tax_percent numeric(18,2) not null default 0
);

create table dbo.product_master (
    prod_code int primary key,
    prod_name varchar(100) not null,
    prod_companyid int not null default 0,                -- 0 = common to all companies
    prod_mfrcode int not null default 0,
    prod_mfrshortname varchar(20) not null default '',
    prod_alternatecode varchar(20) not null default '',
    prod_drugname varchar(100) not null default '',
    prod_pack varchar(50) not null default '',
    prod_boxpack varchar(20) not null default '',
    prod_baseunit int not null default 1,
    prod_recent_mrp numeric(18,2) not null default 0,
    prod_recent_salrate numeric(18,2) not null default 0,
    prod_recent_saltax int not null default 0 references dbo.tax_master,
    prod_offer varchar(50) not null default '',
    prod_stock numeric(18,4) not null default 0,
    prod_recent_expiry timestamp,
    prod_minbillqty numeric(18,4) not null default 0,
    prod_maxbillqty numeric(18,4) not null default 0,
    prod_active int not null default 1,
    prod_timestamp bigint
);

create table dbo.company_wise_total_stock (
    cwts_product_code int not null,
    cwts_company_code int not null,
    cwts_total_stock numeric(18,4) not null default 0,
    cwts_changed_date timestamp not null default localtimestamp,
    cwts_timestamp bigint,
    primary key (cwts_product_code, cwts_company_code)
);

create table dbo.salesorder_header (
    soh_seqno bigint not null,
    soh_companyid int not null,
    soh_tranyear varchar(10) not null,
    soh_billno bigint not null default 0,
    soh_billdate timestamp not null default localtimestamp,
    soh_customercode int not null,
    soh_name varchar(100) not null default '',
    soh_amount numeric(18,2) not null default 0,
    soh_remarks text not null default '',
    soh_visittype varchar(10) not null default '',       -- W web page, WMV mobile web page, VD mobile app
    soh_userid int not null default 0,
    soh_generatedby varchar(3) not null default '',      -- C customer, R rep
    soh_weborderno varchar(50) not null default '',
    soh_weborderdate timestamp,
    soh_weborder_api_id int not null default 0,
    soh_latitude varchar(30) not null default '',
    soh_longitude varchar(30) not null default '',
    soh_order_location text not null default '',
    soh_billmode int not null default 0,                  -- 1 while the order is still being saved
    soh_group_seqno varchar(250) not null default '',
    soh_data_uploaded_in_crm int not null default 0,
    soh_timestamp bigint,
    primary key (soh_seqno, soh_companyid, soh_tranyear)
);

create table dbo.salesorder_detail (
    sod_seqno bigint not null,
    sod_companyid int not null,
    sod_tranyear varchar(10) not null,
    sod_sno int not null,
    sod_prod_code int not null,
    sod_qty numeric(18,4) not null default 0,
    sod_free numeric(18,4) not null default 0,
    sod_prate numeric(18,2) not null default 0,
    sod_rate numeric(18,2) not null default 0,
    sod_srate numeric(18,2) not null default 0,
    sod_mrp numeric(18,2) not null default 0,
    sod_baseunit int not null default 1,
    sod_taxcode int not null default 0,
    sod_taxpercent numeric(18,2) not null default 0,
    sod_taxamount numeric(18,2) not null default 0,
    sod_amount numeric(18,2) not null default 0,          -- qty x rate plus tax
    sod_billed_qty numeric(18,4) not null default 0,
    sod_billed_free numeric(18,4) not null default 0,
    primary key (sod_seqno, sod_companyid, sod_tranyear, sod_sno)
);

create table dbo.sales_invoice_detail (
    sid_seqno bigint not null,
    sid_companyid int not null,
    sid_tranyear varchar(10) not null,
    sid_billno varchar(20) not null,
    sid_billdate timestamp not null,
    sid_cust_code int not null,
    sid_billamount numeric(18,2) not null default 0,
    sid_ordertype varchar(20) not null default '',
    sid_order_seqno bigint not null default 0,            -- the sales order billed, 0 for none
    sid_timestamp bigint,
    primary key (sid_seqno, sid_companyid, sid_tranyear)
);

create table dbo.sales_invoice_item (
    sii_seqno bigint not null,
    sii_companyid int not null,
    sii_tranyear varchar(10) not null,
    sii_sno int not null,
    sii_prod_code int not null,
    sii_batchno varchar(20) not null default '',
    sii_expiry timestamp,
    sii_qty numeric(18,4) not null default 0,
    sii_free numeric(18,4) not null default 0,
    sii_rate numeric(18,2) not null default 0,
    sii_mrp numeric(18,2) not null default 0,
    sii_taxpercent numeric(18,2) not null default 0,
    sii_amount numeric(18,2) not null default 0,
    primary key (sii_seqno, sii_companyid, sii_tranyear, sii_sno)
);

create table dbo.outstanding_detail (
    osd_id serial primary key,
    osd_companycode int not null,
    osd_tranyear varchar(10) not null,
    osd_seqno bigint not null,
    osd_vouchertype varchar(5) not null,                  -- SB sales bill, SR sales return, OA on account
    osd_transtype varchar(30) not null default '',
    osd_voucherno varchar(20) not null,
    osd_voucherdate timestamp not null,
    osd_duedate timestamp,
    osd_cus_code int not null,
    osd_billamount numeric(18,2) not null default 0,
    osd_balance numeric(18,2) not null default 0,
    osd_timestamp bigint,
    unique (osd_companycode, osd_tranyear, osd_vouchertype, osd_seqno)
);

create table dbo.mob_appreceipt (
    map_id serial primary key,
    map_rno int not null,
    map_companyid int not null,
    map_tranyear varchar(10) not null default '',
    map_date timestamp not null default localtimestamp,
    map_cus_code int not null,
    map_userid int not null default 0,
    map_paytype int not null default 0,                   -- 0 cash, 1 cheque (a card payment is 1 with map_importno 1)
    map_importno int not null default 0,
    map_amount numeric(18,2) not null default 0,
    map_chequeno varchar(30) not null default '',
    map_chequedate timestamp,
    map_bankname varchar(100) not null default '',
    map_rowno int not null default 0,
    map_remarks text not null default '',
    map_refno text not null default '',                   -- billno~billamount~receipt~companyid~seqno~billtype, ~ joined
    map_source varchar(10) not null default '',           -- MB = mobile app
    map_status int not null default 0,                    -- 1 = entered from the app, not yet posted
    map_timestamp bigint
);

create table dbo.customer_top_transaction_history (
    ctth_pkid bigserial primary key,
    ctth_customercode bigint not null,
    ctth_customername varchar(100) not null default '',
    ctth_trantype varchar(30) not null,
    ctth_trannumber varchar(20) not null,
    ctth_trandate timestamp not null,
    ctth_tranamount numeric(18,2) not null default 0,
    ctth_refdate timestamp,
    ctth_refnumber varchar(20),
    ctth_remarks text not null default '',
    ctth_companyid int not null,
    ctth_timestamp bigint,
    ctth_sync_date timestamp not null default localtimestamp
);

create table dbo.user_order_sequence_master (
    uosm_user_type varchar(5) not null,
    uosm_user_id bigint not null,
    uosm_seqno bigint not null default 0,
    uosm_timestamp bigint,
    primary key (uosm_user_type, uosm_user_id)
);

create table dbo.mobile_data_sync_api_setting (
    mdsas_id int primary key,
    mdsas_name varchar(100) not null,
    mdsas_api_url_name varchar(100) not null,
    mdsas_order int not null default 0,
    mdsas_ismandatory boolean not null default false,
    mdsas_login_sync_ismandatory boolean not null default false,
    mdsas_opp_mdsas_id int not null default 0,
    mdsas_allow_user_access boolean not null default true,
    mdsas_sync_active boolean not null default true,
    mdsas_timestamp bigint
);

create table dbo.web_scroll_setting (
    wss_id int primary key,
    wss_title varchar(100) not null,
    wss_message text not null default '',
    wss_from_date timestamp not null,
    wss_to_date timestamp not null,
    wss_active int not null default 1,
    wss_order int not null default 0,
    wss_timestamp bigint
);

create table dbo.cookies_data (
    cd_id serial primary key,
    cd_loginid bigint not null,
    cd_header_value text not null default '',
    cd_detail_value text not null default '',
    cd_screen_tag varchar(10) not null,
    cd_updated_date timestamp not null default localtimestamp,
    unique (cd_loginid, cd_screen_tag)
);

create trigger row_version before insert or update on dbo.configuration for each row execute function dbo.trg_row_version('conf_timestamp');
create trigger row_version before insert or update on dbo.area_master for each row execute function dbo.trg_row_version('area_timestamp');
create trigger row_version before insert or update on dbo.rep_master for each row execute function dbo.trg_row_version('rep_timestamp');
create trigger row_version before insert or update on dbo.customer_master for each row execute function dbo.trg_row_version('cus_timestamp');
create trigger row_version before insert or update on dbo.product_master for each row execute function dbo.trg_row_version('prod_timestamp');
create trigger row_version before insert or update on dbo.company_wise_total_stock for each row execute function dbo.trg_row_version('cwts_timestamp');
create trigger row_version before insert or update on dbo.salesorder_header for each row execute function dbo.trg_row_version('soh_timestamp');
create trigger row_version before insert or update on dbo.sales_invoice_detail for each row execute function dbo.trg_row_version('sid_timestamp');
create trigger row_version before insert or update on dbo.outstanding_detail for each row execute function dbo.trg_row_version('osd_timestamp');
create trigger row_version before insert or update on dbo.mob_appreceipt for each row execute function dbo.trg_row_version('map_timestamp');
create trigger row_version before insert or update on dbo.customer_top_transaction_history for each row execute function dbo.trg_row_version('ctth_timestamp');
create trigger row_version before insert or update on dbo.user_order_sequence_master for each row execute function dbo.trg_row_version('uosm_timestamp');
create trigger row_version before insert or update on dbo.mobile_data_sync_api_setting for each row execute function dbo.trg_row_version('mdsas_timestamp');
create trigger row_version before insert or update on dbo.web_scroll_setting for each row execute function dbo.trg_row_version('wss_timestamp');

-- A customer's outstanding amount and bill count follow his unpaid sales bills.
create function dbo.trg_outstanding_customer() returns trigger language plpgsql as $$
begin
    update dbo.customer_master
    set cus_outstand_amount = (select coalesce(sum(osd_balance), 0) from dbo.outstanding_detail where osd_cus_code = cus_code and osd_vouchertype = 'SB'),
        cus_outstand_bill_count = (select count(*) from dbo.outstanding_detail where osd_cus_code = cus_code and osd_vouchertype = 'SB' and osd_balance > 0)
    where cus_code in (old.osd_cus_code, new.osd_cus_code);
    return null;
end $$;

create trigger outstanding_customer after insert or update or delete on dbo.outstanding_detail for each row execute function dbo.trg_outstanding_customer();

-- Credit position of each customer: age of the oldest unpaid bill, outstanding net of returns, on-account money.
create view dbo.customer_credit as
select c.cus_code,
       coalesce(current_date - min(o.osd_voucherdate::date) filter (where o.osd_vouchertype = 'SB' and o.osd_balance > 0), 0)::int as mincrdayscount,
       coalesce(sum(o.osd_balance), 0)::numeric(18,2) as totaloutstandingwithsalereturn,
       coalesce(-sum(o.osd_balance) filter (where o.osd_vouchertype = 'OA'), 0)::numeric(18,2) as onaccountamount
from dbo.customer_master c
left join dbo.outstanding_detail o on o.osd_cus_code = c.cus_code
group by c.cus_code;

-- The web logins: customers (Utype C) and reps (R, or RCM when the rep sees only his mapped customers).
create view dbo.qrygetwebuser as
select cus_web_username as name, cus_web_password as pwd, cus_web_active as isactive, 'C'::varchar(3) as utype,
       cus_companyid::varchar(50) as companyid, cus_code as code
from dbo.customer_master where coalesce(cus_web_username, '') <> ''
union all
select rep_web_username, rep_web_password, rep_web_active, case when rep_mapcustonly then 'RCM' else 'R' end,
       rep_accesscompany, rep_code
from dbo.rep_master where coalesce(rep_web_username, '') <> '';
