-- The web ordering site's database, for PostgreSQL 15 behind the SQL Server stand-in (stubs/SqlServerStandIn).
-- The stored procedures and table-valued functions the site calls, as functions that return their rows.
-- The stand-in turns `exec name args` / `name args` into `select * from dbo.name(args)` and a CommandType.StoredProcedure
-- call into named notation, so parameters carry the callers' @names in lower case.

set search_path = dbo, public;

-- Result columns are typed with these domains: PostgreSQL drops the typmod of a plain numeric(18,4) result column,
-- while a domain reaches the client as its base type with precision and scale.
create domain dbo.numeric18_4 as numeric(18,4);
create domain dbo.numeric18_2 as numeric(18,2);

-- Helpers
create function dbo.ufn_in_list(value int, list text) returns boolean language sql immutable as $$
    select coalesce(trim(list), '') in ('', '0') or value::text = any (string_to_array(replace(list, ' ', ''), ','))
$$;

create function dbo.ufn_to_date(value text) returns date language sql immutable as $$
    select case when coalesce(trim(value), '') = '' then null
                when trim(value) ~ '^\d{4}' then to_date(translate(left(trim(value), 10), '/.', '--'), 'YYYY-MM-DD')
                else to_date(translate(split_part(trim(value), ' ', 1), '/.', '--'), 'DD-MM-YYYY') end
$$;

create function dbo.ufn_url_encode(value text) returns text language sql immutable as $$
    select coalesce(string_agg(case when ch ~ '^[A-Za-z0-9._~-]$' then ch
                                    else upper(regexp_replace(encode(convert_to(ch, 'UTF8'), 'hex'), '(..)', '%\1', 'g')) end, ''), '')
    from regexp_split_to_table(value, '') as ch
$$;

-- dbo.ufn_string_split(text, delimiter) -> data
create function dbo.ufn_string_split(value text, delimiter text) returns table(data varchar) language sql immutable as $$
    select trim(x) from unnest(string_to_array(value, delimiter)) as x
$$;

-- Configuration rows WebCommon.setConfigVariable reads.
create function dbo.usp_web_configuration_setting() returns table(conf_name varchar, conf_value text) language sql stable as $$
    select conf_name, conf_value from dbo.configuration order by conf_name
$$;

-- Configuration for the mobile app, changed after last_ts.
create function dbo.usp_configration_list(last_ts bigint default 0)
returns table(conf_name varchar, conf_value text, cm_config_caption varchar) language sql stable as $$
    select conf_name, conf_value, conf_caption from dbo.configuration where conf_timestamp > coalesce(last_ts, 0) order by conf_timestamp
$$;

-- The product list of every caller. page_no 0 or 1 is the first page, top_rows 0 all rows, product_codes '' all or a comma
-- list, active_only 1 active products or 0 all, last_timestamp -1 any or only products changed after it (ordered by change).
create function dbo.usp_web_product_list(stock_only int default 0, customer_code bigint default 0, search_text text default '',
    page_no int default 0, top_rows int default 0, product_codes text default '', active_only int default 1, last_timestamp bigint default -1)
returns table(prod_code int, prod_name varchar, prod_companyid int, cmp_shortname varchar, qty dbo.numeric18_4, config_qty text,
    prod_recent_mrp dbo.numeric18_2, prod_recent_salrate dbo.numeric18_2, tax dbo.numeric18_2, offer varchar, prod_min_expiry text,
    prod_expiry_age int, prod_recent_expiry timestamp, prod_mfrshortname varchar, prod_mfrcode int, prod_alternatecode varchar,
    prod_boxpack varchar, prod_pack varchar, prod_drugname varchar, prod_minbillqty dbo.numeric18_4, prod_maxbillqty dbo.numeric18_4,
    prod_nameaz09 text, pstatus int, prodtimestamp bigint, totalrecord bigint, pagecount int, incrementalcount bigint)
language sql stable as $$
    with p as (
        select pm.*, count(*) over () as total,
               row_number() over (order by case when last_timestamp >= 0 then pm.prod_timestamp end, pm.prod_name, pm.prod_code) as rn
        from dbo.product_master pm
        where (active_only = 0 or pm.prod_active = 1)
          and (stock_only = 0 or pm.prod_stock > 0)
          and (last_timestamp < 0 or pm.prod_timestamp > last_timestamp)
          and (coalesce(product_codes, '') = '' or pm.prod_code::text = any (string_to_array(replace(product_codes, ' ', ''), ',')))
          and (coalesce(search_text, '') = '' or pm.prod_name ilike '%' || search_text || '%'
               or pm.prod_alternatecode ilike '%' || search_text || '%' or pm.prod_drugname ilike '%' || search_text || '%')
    ), lov as (
        select coalesce((select wuc_value from dbo.wo_user_configuration where wuc_id = 16), '0') = '1' as stock_words
    )
    select p.prod_code, p.prod_name, p.prod_companyid, c.cmp_shortname, p.prod_stock,
           case when not lov.stock_words then p.prod_stock::text when p.prod_stock > 0 then 'In Stock' else 'No Stock' end,
           p.prod_recent_mrp, p.prod_recent_salrate, coalesce(t.tax_percent, 0)::dbo.numeric18_2,
           case when cu.cus_webshowoffer is false then '' else p.prod_offer end,
           coalesce(to_char(p.prod_recent_expiry, 'YYYY-MM-DD'), '0'), coalesce(p.prod_recent_expiry::date - current_date, 0),
           p.prod_recent_expiry, p.prod_mfrshortname, p.prod_mfrcode, p.prod_alternatecode, p.prod_boxpack, p.prod_pack,
           p.prod_drugname, p.prod_minbillqty, p.prod_maxbillqty, upper(regexp_replace(p.prod_name, '[^A-Za-z0-9]', '', 'g')),
           p.prod_active, p.prod_timestamp, p.total,
           case when coalesce(top_rows, 0) > 0 then ceil(p.total::numeric / top_rows)::int else 1 end, p.rn
    from p cross join lov
    left join dbo.company_master c on c.cmp_id = p.prod_companyid
    left join dbo.tax_master t on t.tax_code = p.prod_recent_saltax
    left join dbo.customer_master cu on cu.cus_code = customer_code
    where coalesce(top_rows, 0) <= 0 or (p.rn > (greatest(page_no, 1) - 1) * top_rows and p.rn <= greatest(page_no, 1) * top_rows)
    order by p.rn
$$;

-- One customer with his rep, company and credit position.
create function dbo.usp_customer_detail(custcode bigint default 0)
returns table(cus_code int, cus_name varchar, cus_street varchar, cus_address varchar, cus_place varchar, cus_pin varchar,
    cus_mobile varchar, cus_companyid int, cmp_name varchar, rep_name varchar, cus_outstand_amount dbo.numeric18_2,
    cus_outstand_bill_count int, totaloutstandingwithsalereturn dbo.numeric18_2, onaccountamount dbo.numeric18_2,
    cus_minorderamount dbo.numeric18_2, cus_crlimit dbo.numeric18_2, cus_crdays int, mincrdayscount int, crdayswarningmessage text)
language sql stable as $$
    select c.cus_code, c.cus_name, c.cus_street, c.cus_address, c.cus_place, c.cus_pin, c.cus_mobile, c.cus_companyid, m.cmp_name,
           r.rep_name, c.cus_outstand_amount, c.cus_outstand_bill_count, cc.totaloutstandingwithsalereturn, cc.onaccountamount,
           c.cus_minorderamount, c.cus_crlimit, c.cus_crdays, cc.mincrdayscount,
           case when c.cus_crdays > 0 and cc.mincrdayscount > c.cus_crdays
                then 'Credit days exceeded: oldest unpaid bill is ' || cc.mincrdayscount || ' days old, allowed ' || c.cus_crdays || ' days.'
                else '' end
    from dbo.customer_master c
    join dbo.customer_credit cc on cc.cus_code = c.cus_code
    left join dbo.company_master m on m.cmp_id = c.cus_companyid
    left join dbo.rep_master r on r.rep_code = c.cus_repcode
    where c.cus_code = custcode
$$;

-- Customers for the mobile app and the order page. custid / repcode 0 = all, custtimestamp: changed after it,
-- companyid: comma list ('' or 0 = all), getmaxtoprecordcount 0 = all.
create function dbo.getcustomermasterdata_wo(custid bigint default 0, custtimestamp bigint default 0, companyid text default '',
    repcode bigint default 0, getmaxtoprecordcount bigint default 0)
returns table(cus_code int, cus_name varchar, cus_alternatecode varchar, cus_address varchar, cus_street varchar, cus_place varchar,
    cus_pin varchar, cus_mobile varchar, cus_officephone1 varchar, cus_companyid int, cus_repcode int, rep_name varchar,
    cus_mfrcode int, cus_crlimit dbo.numeric18_2, cus_crdays int, cus_fifo_tran_crdays_count int, cus_outstand_amount dbo.numeric18_2,
    cus_outstand_bill_count int, custimestamp bigint, cstatus int, cus_webshowoffer boolean, cus_minorderamount dbo.numeric18_2,
    crdayswarningmessage text)
language sql stable as $$
    select c.cus_code, c.cus_name, c.cus_alternatecode, c.cus_address, c.cus_street, c.cus_place, c.cus_pin, c.cus_mobile,
           c.cus_officephone1, c.cus_companyid, c.cus_repcode, r.rep_name, c.cus_mfrcode, c.cus_crlimit, c.cus_crdays,
           cc.mincrdayscount, c.cus_outstand_amount, c.cus_outstand_bill_count, c.cus_timestamp, c.cus_activemode,
           c.cus_webshowoffer, c.cus_minorderamount,
           case when c.cus_crdays > 0 and cc.mincrdayscount > c.cus_crdays
                then 'Credit days exceeded: oldest unpaid bill is ' || cc.mincrdayscount || ' days old, allowed ' || c.cus_crdays || ' days.'
                else '' end
    from dbo.customer_master c
    join dbo.customer_credit cc on cc.cus_code = c.cus_code
    left join dbo.rep_master r on r.rep_code = c.cus_repcode
    where (coalesce(custid, 0) = 0 or c.cus_code = custid)
      and c.cus_timestamp > coalesce(custtimestamp, 0)
      and dbo.ufn_in_list(c.cus_companyid, companyid)
      and (coalesce(repcode, 0) = 0 or c.cus_repcode = repcode)
    order by c.cus_timestamp
    limit nullif(coalesce(getmaxtoprecordcount, 0), 0)
$$;

-- A rep login's details for the mobile app: userid is the rep code or login name ('' or 0 = all reps with a login),
-- companyid a comma list the rep's access companies must share ('' = any).
create function dbo.getuserdetails(userid text default '0', companyid text default '')
returns table(uid int, name varchar, password varchar, birthday text, maxallowratepre dbo.numeric18_2, repname varchar,
    rep_accesscompany varchar, rep_mapcustonly boolean)
language sql stable as $$
    select r.rep_code, r.rep_web_username, r.rep_web_password, coalesce(to_char(r.rep_birthday, 'DD/MM/YYYY'), ''),
           r.rep_maxallowratepre, r.rep_name, r.rep_accesscompany, r.rep_mapcustonly
    from dbo.rep_master r
    where coalesce(r.rep_web_username, '') <> ''
      and (coalesce(trim(userid), '') in ('', '0') or r.rep_code::text = trim(userid) or lower(r.rep_web_username) = lower(trim(userid)))
      and (coalesce(trim(companyid), '') = '' or r.rep_accesscompany = ''
           or string_to_array(replace(r.rep_accesscompany, ' ', ''), ',') && string_to_array(replace(companyid, ' ', ''), ','))
    order by r.rep_code
$$;

-- Outstanding per customer and company, for groups changed after custtimestamp.
create function dbo.getoutstandingsummary(custid bigint default 0, custtimestamp bigint default 0, companyid text default '',
    repcode bigint default 0, getmaxtoprecordcount bigint default 0)
returns table(osd_cus_code int, osd_companycode int, balance dbo.numeric18_2, osdmaxtimestamp bigint)
language sql stable as $$
    select o.osd_cus_code, o.osd_companycode, sum(o.osd_balance)::dbo.numeric18_2, max(o.osd_timestamp)
    from dbo.outstanding_detail o
    join dbo.customer_master c on c.cus_code = o.osd_cus_code
    where (coalesce(custid, 0) = 0 or o.osd_cus_code = custid)
      and dbo.ufn_in_list(o.osd_companycode, companyid)
      and (coalesce(repcode, 0) = 0 or c.cus_repcode = repcode)
    group by o.osd_cus_code, o.osd_companycode
    having max(o.osd_timestamp) > coalesce(custtimestamp, 0)
    order by max(o.osd_timestamp)
    limit nullif(coalesce(getmaxtoprecordcount, 0), 0)
$$;

-- A customer's unpaid bills and returns, oldest first.
create function dbo.getoutstandingdetail(custid bigint default 0, companyid text default '', getmaxtoprecordcount bigint default 0)
returns table(osd_voucherno varchar, days int, osd_billamount dbo.numeric18_2, osd_balance dbo.numeric18_2, osd_transtype varchar,
    osd_vouchertype varchar, osd_voucherdate text, osd_minvoucherdate text, osd_maxvoucherdate text, osd_duedate text,
    osd_tranyear varchar, osd_cus_code bigint, osd_companycode int, cmp_name varchar, cmp_shortname varchar, osd_seqno bigint)
language sql stable as $$
    select o.osd_voucherno, current_date - o.osd_voucherdate::date, o.osd_billamount, o.osd_balance, o.osd_transtype,
           o.osd_vouchertype, to_char(o.osd_voucherdate, 'DD/MM/YYYY'),
           to_char(min(o.osd_voucherdate) over (partition by o.osd_cus_code), 'DD/MM/YYYY'),
           to_char(max(o.osd_voucherdate) over (partition by o.osd_cus_code), 'DD/MM/YYYY'),
           coalesce(to_char(o.osd_duedate, 'DD/MM/YYYY'), ''), o.osd_tranyear, o.osd_cus_code, o.osd_companycode,
           m.cmp_name, m.cmp_shortname, o.osd_seqno
    from dbo.outstanding_detail o
    left join dbo.company_master m on m.cmp_id = o.osd_companycode
    where (coalesce(custid, 0) = 0 or o.osd_cus_code = custid)
      and dbo.ufn_in_list(o.osd_companycode, companyid)
      and o.osd_balance <> 0
    order by o.osd_voucherdate, o.osd_id
    limit nullif(coalesce(getmaxtoprecordcount, 0), 0)
$$;

-- Keeps the highest order sequence number the mobile app has used per user.
create function dbo.usp_save_user_order_sequence_master(user_type text, user_id bigint, seqno bigint)
returns table(uosm_user_type varchar, uosm_user_id bigint, uosm_seqno bigint) language sql as $$
    insert into dbo.user_order_sequence_master as u (uosm_user_type, uosm_user_id, uosm_seqno)
    select upper(trim(user_type)), user_id, coalesce(seqno, 0) where coalesce(user_id, 0) > 0
    on conflict (uosm_user_type, uosm_user_id) do update set uosm_seqno = excluded.uosm_seqno where u.uosm_seqno < excluded.uosm_seqno;
    select u.uosm_user_type, u.uosm_user_id, u.uosm_seqno from dbo.user_order_sequence_master u
    where u.uosm_user_type = upper(trim(user_type)) and u.uosm_user_id = user_id
$$;

-- Orders for the order status list. order_no '0' = all; user_type C: the customer's orders, R: orders the rep placed or of his
-- customers, RCM: orders of his mapped customers; dates dd/MM/yyyy or yyyy-MM-dd, '' = open.
create function dbo.usp_weborderstatus(order_no text default '0', user_type text default 'C', code text default '0',
    from_date text default '', to_date text default '')
returns table(soh_seqno bigint, soh_companyid int, soh_tranyear varchar, soh_billno bigint, soh_billdate text, soh_amount dbo.numeric18_2,
    soh_customercode int, cus_name varchar, cus_address varchar, cus_repcode int, cmp_name varchar, soh_visittype varchar,
    generatedby varchar, generatedbyname varchar, orderstatus text)
language sql stable as $$
    select h.soh_seqno, h.soh_companyid, h.soh_tranyear, h.soh_billno, to_char(h.soh_billdate, 'DD/MM/YYYY'), h.soh_amount,
           h.soh_customercode, c.cus_name, c.cus_address, c.cus_repcode, m.cmp_name, h.soh_visittype, h.soh_generatedby,
           case when h.soh_generatedby = 'C' then c.cus_name else coalesce(r.rep_name, '') end,
           case when exists (select 1 from dbo.sales_invoice_detail i where i.sid_order_seqno = h.soh_seqno
                             and i.sid_companyid = h.soh_companyid and i.sid_tranyear = h.soh_tranyear) then 'Billed' else 'Pending' end
    from dbo.salesorder_header h
    join dbo.customer_master c on c.cus_code = h.soh_customercode
    left join dbo.company_master m on m.cmp_id = h.soh_companyid
    left join dbo.rep_master r on r.rep_code = h.soh_userid and h.soh_generatedby = 'R'
    where h.soh_billmode = 0
      and (coalesce(trim(order_no), '') in ('', '0') or h.soh_billno::text = trim(order_no))
      and case upper(trim(user_type))
              when 'C' then h.soh_customercode::text = trim(code)
              when 'RCM' then c.cus_repcode::text = trim(code)
              else (h.soh_generatedby = 'R' and h.soh_userid::text = trim(code)) or c.cus_repcode::text = trim(code) end
      and h.soh_billdate::date >= coalesce(dbo.ufn_to_date(from_date), '-infinity')
      and h.soh_billdate::date <= coalesce(dbo.ufn_to_date(to_date), 'infinity')
    order by h.soh_billdate desc, h.soh_companyid, h.soh_seqno desc
$$;

-- Sales bills between two dates: summary 1 gives one row per customer (billcount, billvalue), 0 one row per bill.
-- rep_code 0 = all reps, cust_code 0 = all customers.
create function dbo.usp_sales_invoice_detail(rep_code bigint default 0, cust_code bigint default 0, from_date text default '',
    to_date text default '', summary int default 0)
returns table(sid_cust_code bigint, cus_name varchar, cus_address varchar, cus_repcode bigint, billcount int, billvalue dbo.numeric18_2,
    sid_seqno bigint, sid_companyid int, sid_tranyear varchar, cmp_name varchar, sid_billno varchar, sid_billdate text,
    sid_billamount dbo.numeric18_2, sid_ordertype varchar)
language sql stable as $$
    with b as (
        select i.*, c.cus_name, c.cus_address, c.cus_repcode, m.cmp_name
        from dbo.sales_invoice_detail i
        join dbo.customer_master c on c.cus_code = i.sid_cust_code
        left join dbo.company_master m on m.cmp_id = i.sid_companyid
        where (coalesce(rep_code, 0) = 0 or c.cus_repcode = rep_code)
          and (coalesce(cust_code, 0) = 0 or i.sid_cust_code = cust_code)
          and i.sid_billdate::date >= coalesce(dbo.ufn_to_date(from_date), '-infinity')
          and i.sid_billdate::date <= coalesce(dbo.ufn_to_date(to_date), 'infinity')
    )
    select sid_cust_code, min(cus_name), min(cus_address), min(cus_repcode), count(*)::int, sum(sid_billamount)::dbo.numeric18_2,
           null, null, null, null, null, null, null, null
    from b where summary = 1 group by sid_cust_code
    union all
    select sid_cust_code, cus_name, cus_address, cus_repcode, 1, sid_billamount, sid_seqno, sid_companyid, sid_tranyear, cmp_name,
           sid_billno, to_char(sid_billdate, 'DD/MM/YYYY'), sid_billamount, sid_ordertype
    from b where summary <> 1
    order by 1, 7
$$;

-- A bill's lines as one XML document.
create function dbo.ufn_xml_sales_invoice_detail(seqno bigint, companyid int, tranyear text) returns table(sid_xml text)
language sql stable as $$
    select xmlelement(name rows, xmlagg(xmlelement(name row, xmlforest(i.sii_sno as sno, i.sii_prod_code as prod_code, p.prod_name,
               i.sii_batchno as batchno, to_char(i.sii_expiry, 'MM-YYYY') as expiry, i.sii_qty as qty, i.sii_free as free,
               i.sii_rate as rate, i.sii_mrp as mrp, i.sii_taxpercent as tax, i.sii_amount as amount)) order by i.sii_sno))::text
    from dbo.sales_invoice_item i
    left join dbo.product_master p on p.prod_code = i.sii_prod_code
    where i.sii_seqno = seqno and i.sii_companyid = companyid and i.sii_tranyear = tranyear
    having count(*) > 0
$$;

-- Customers whose oldest unpaid bill is older than their credit days; rep_code 0 = all reps.
create function dbo.ufn_creditdaysexceedcustomers(rep_code bigint default 0)
returns table(cus_code bigint, cus_name varchar, cus_address varchar, cus_mobile varchar, cus_crdays int,
    cus_outstand_amount dbo.numeric18_2, cus_outstand_bill_count int, mincrdayscount int)
language sql stable as $$
    select c.cus_code, c.cus_name, c.cus_address, c.cus_mobile, c.cus_crdays, c.cus_outstand_amount, c.cus_outstand_bill_count,
           cc.mincrdayscount
    from dbo.customer_master c
    join dbo.customer_credit cc on cc.cus_code = c.cus_code
    where c.cus_activemode = 1 and c.cus_crdays > 0 and cc.mincrdayscount > c.cus_crdays
      and (coalesce(rep_code, 0) = 0 or c.cus_repcode = rep_code)
$$;

-- Scroll messages changed after last_ts (inactive ones too, so the app drops them).
create function dbo.ufn_web_scroll_setting(last_ts bigint default 0)
returns table(wss_id int, wss_title varchar, wss_message text, wss_from_date timestamp, wss_to_date timestamp, wss_active boolean,
    wss_order int, wss_timestamp_value bigint)
language sql stable as $$
    select wss_id, wss_title, wss_message, wss_from_date, wss_to_date, wss_active <> 0, wss_order, wss_timestamp
    from dbo.web_scroll_setting where wss_timestamp > coalesce(last_ts, 0)
$$;

-- The mobile app's menu for a user type (C, R, RCM).
create function dbo.usp_mobile_menu_list(user_type text default '')
returns table(wuc_id int, wuc_caption varchar, wuc_mobile_position dbo.numeric18_2, wuc_mobile_url varchar, wuc_mobile_url_argument varchar,
    wuc_mobile_home_screen boolean, wuc_mobile_screen_landscape boolean, wuc_mobile_parent_id int)
language sql stable as $$
    select wuc_id, wuc_caption, wuc_mobile_position, wuc_mobile_url, wuc_mobile_url_argument, wuc_mobile_home_screen,
           wuc_mobile_screen_landscape, wuc_mobile_parent_id
    from dbo.wo_user_configuration
    where wuc_type = 'M' and wuc_active = 1
      and upper(trim(coalesce(user_type, ''))) = any (string_to_array(replace(wuc_mobile_user_types, ' ', ''), ','))
    order by wuc_mobile_parent_id, wuc_mobile_position
$$;

-- A UPI payment URL per company ('' for a company without a UPI id).
create function dbo.usp_upiurl(remark text, amount numeric) returns table(cmp_id int, cmp_name varchar, upiurl text)
language sql stable as $$
    select c.cmp_id, c.cmp_name,
           case when c.cmp_upi_id = '' then ''
                else 'upi://pay?pa=' || dbo.ufn_url_encode(c.cmp_upi_id) || '&pn=' || dbo.ufn_url_encode(c.cmp_name)
                     || '&am=' || round(coalesce(amount, 0), 2)::text || '&cu=INR&tn=' || dbo.ufn_url_encode(coalesce(remark, '')) end
    from dbo.company_master c order by c.cmp_id
$$;

-- The saved cart of a login and screen: one row, replaced on each save.
create function dbo.usp_save_cookies_data(login_id bigint, header_value text, detail_value text, screen_tag text)
returns table(cd_loginid bigint, cd_screen_tag varchar) language sql as $$
    insert into dbo.cookies_data as d (cd_loginid, cd_header_value, cd_detail_value, cd_screen_tag)
    values (login_id, coalesce(header_value, ''), coalesce(detail_value, ''), coalesce(screen_tag, ''))
    on conflict (cd_loginid, cd_screen_tag) do update
        set cd_header_value = excluded.cd_header_value, cd_detail_value = excluded.cd_detail_value, cd_updated_date = localtimestamp
    returning d.cd_loginid, d.cd_screen_tag
$$;

-- One web order (all companies saved under one group key) as the CRM's order summary; the lines as JSON text.
create function dbo.usp_order_summary_with_json_data(group_seqno text)
returns table(cwos_crm_cust_code bigint, cwos_soh_group_seqno text, cwos_soh_tranyear text, cwos_soh_customercode bigint,
    cwos_soh_customer_information text, cwos_soh_billdate timestamp, cwos_soh_amount dbo.numeric18_2, cwos_soh_billno_collection text,
    cwos_soh_timestamp_value bigint, cwos_order_data text)
language sql stable as $$
    select coalesce((select max(rm_customerid) from dbo.registration_master), 0), min(h.soh_group_seqno), min(h.soh_tranyear),
           min(h.soh_customercode),
           (select json_build_object('code', c.cus_code, 'name', c.cus_name, 'street', c.cus_street, 'address', c.cus_address,
                                     'place', c.cus_place, 'pin', c.cus_pin, 'mobile', c.cus_mobile)::text
            from dbo.customer_master c where c.cus_code = min(h.soh_customercode)),
           max(h.soh_billdate), sum(h.soh_amount)::dbo.numeric18_2, string_agg(h.soh_billno::text, ',' order by h.soh_companyid),
           max(h.soh_timestamp),
           (select json_agg(json_build_object('companyid', d.sod_companyid, 'seqno', d.sod_seqno, 'sno', d.sod_sno,
                                              'prod_code', d.sod_prod_code, 'prod_name', p.prod_name, 'qty', d.sod_qty,
                                              'free', d.sod_free, 'rate', d.sod_rate, 'mrp', d.sod_mrp,
                                              'tax', d.sod_taxpercent, 'amount', d.sod_amount)
                            order by d.sod_companyid, d.sod_sno)::text
            from dbo.salesorder_detail d
            join dbo.salesorder_header x on x.soh_seqno = d.sod_seqno and x.soh_companyid = d.sod_companyid and x.soh_tranyear = d.sod_tranyear
            left join dbo.product_master p on p.prod_code = d.sod_prod_code
            where x.soh_group_seqno = group_seqno)
    from dbo.salesorder_header h
    where h.soh_group_seqno = group_seqno and coalesce(group_seqno, '') <> ''
    having count(*) > 0
$$;
