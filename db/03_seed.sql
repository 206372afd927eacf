-- The web ordering site's database, for PostgreSQL 15 behind the SQL Server stand-in (stubs/SqlServerStandIn).
-- Seed data: small and coherent. Dates of bills, orders, expiries and messages are relative to the day it is loaded.
--
-- Key ids (tests and README use them):
--   Companies      1 Sunrise Pharma Distributors (SPD, has UPI id), 2 Sunrise Surgicals (SSG, no UPI id);
--                  WOCompanyid '1,2', WOdefaultCompany 1; financial year '2026-2027' (2026-04-01..2027-03-31) default, unsubmitted.
--   Registration   rm_customerid 50001.
--   Reps           11 Ravi Kumar   login ravi / ravi123     access 1,2, all customers (Utype R)
--                  12 Suresh Babu  login suresh / suresh123 access 1,2, rep_mapcustonly (Utype RCM): customers 1002, 1003
--   Customers      1001 City Medicals          company 1, rep 11, login citymed / city123, credit 30 days, oldest bill 20 days,
--                                              outstanding 1021.45 (2 bills), a sales return of 97.13, saved cart [102 x 2]
--                  1002 Green Cross Pharmacy   company 1, rep 12, login greencross / green123, credit 15 days, bill 501 is 56 days old
--                  1003 Lakshmi Medical Stores company 2, rep 12, no login, minimum order amount 1000, offers hidden
--                  1004 Hill View Chemists     company 2, rep 11, inactive
--   Products       101 Paracetamol 500mg Tab (co 1, stock 500, 5% tax, offer 10+1)   102 Amoxicillin 250mg Cap (co 1, 200, 12%)
--                  103 Cough Syrup 100ml (co 1, no stock)      104 Vitamin C Chewable Tab (co 1, 80, expires in 21 days, offer 5+1)
--                  105 Surgical Gloves Medium (co 2, 1000, 12%, offer 10+1)   106 Cotton Bandage 10cm (co 2, 350, 5%)
--                  107 Insulin Syringe 1ml (co 2, 150, 12%, offer 100+5)      108 ORS Sachet Orange (company 0 = all, inactive)
--   Orders         company 1 seqno 1 / order no 1: customer 1001, billed as invoice 502
--                  company 2 seqno 1 / order no 1: rep 12 from the mobile app (web order no 12-1) for 1003, pending
--   Invoices       company 1: 501 (1002), 502 (1001, from order 1), 503 (1001); company 2: 201 (1003)
--   Receipt        map_rno 1: 500.00 from 1001 against bill 502.
--   Settings       AllowExpiryDaysSA 30 + WODontAllowdExpiryItem 1 (104 can't be ordered), WODonotAllowZeroStock 1, WOShowalertMsg 1,
--                  wuc 47 'C' (a customer over his credit days, 1002, is locked), wuc 48 '0' (no order split), wuc 16 '0' (stock as
--                  numbers), wuc 37-39 scheduling on at 18:00, wuc 50 a URL for GetConfigSettingURL.

set search_path = dbo, public;

insert into dbo.company_master (cmp_id, cmp_name, cmp_shortname, cmp_address, cmp_street, cmp_place, cmp_city, cmp_pincode, cmp_mobileno, cmp_officephone1, cmp_email, cmp_upi_id) values
(1, 'Sunrise Pharma Distributors', 'SPD', '12 Market Road, Gandhi Nagar, Chennai 600020', '12 Market Road', 'Gandhi Nagar', 'Chennai', '600020', '9840000001', '044-24000001', 'orders@sunrisepharma.example', 'sunrisepharma@okbank'),
(2, 'Sunrise Surgicals', 'SSG', '5 Hospital Road, Anna Nagar, Chennai 600040', '5 Hospital Road', 'Anna Nagar', 'Chennai', '600040', '9840000002', '044-26000002', 'orders@sunrisesurgicals.example', '');

insert into dbo.financialyear_details (fyd_companyid, fyd_tranyear, fyd_startdate, fyd_enddate, fyd_issubmitted, fyd_isdefault) values
(1, '2025-2026', '2025-04-01', '2026-03-31', 1, 0), (1, '2026-2027', '2026-04-01', '2027-03-31', 0, 1),
(2, '2025-2026', '2025-04-01', '2026-03-31', 1, 0), (2, '2026-2027', '2026-04-01', '2027-03-31', 0, 1);

insert into dbo.registration_master (rm_customerid, rm_data, rm_created_date) values (50001, null, localtimestamp - interval '1 day');

insert into dbo.tax_master values (1, 'GST 0%', 0), (2, 'GST 5%', 5), (3, 'GST 12%', 12), (4, 'GST 18%', 18);

insert into dbo.area_master (area_code, area_name, area_pincode, area_companyid, area_cityid, area_districtid, area_stateid, area_countryid, area_type) values
(1, 'Gandhi Nagar', '600020', 1, 1, 1, 1, 1, 1), (2, 'Anna Nagar', '600040', 1, 1, 1, 1, 1, 1), (3, 'T Nagar', '600017', 2, 1, 1, 1, 1, 1);

insert into dbo.rep_master (rep_code, rep_name, rep_mobile, rep_accesscompany, rep_mapcustonly, rep_birthday, rep_maxallowratepre, rep_web_username, rep_web_password) values
(11, 'Ravi Kumar', '9841000011', '1,2', false, '1988-05-14', 5, 'ravi', 'ravi123'),
(12, 'Suresh Babu', '9841000012', '1,2', true, '1990-09-02', 0, 'suresh', 'suresh123');

insert into dbo.customer_master (cus_code, cus_name, cus_alternatecode, cus_street, cus_address, cus_place, cus_pin, cus_mobile, cus_officephone1,
    cus_companyid, cus_repcode, cus_areacode, cus_crlimit, cus_crdays, cus_minorderamount, cus_webshowoffer, cus_activemode, cus_web_username, cus_web_password) values
(1001, 'City Medicals', 'CM01', '4 North Street', 'Gandhi Nagar', 'Chennai', '600020', '9842000001', '044-24001001', 1, 11, 1, 50000, 30, 0, true, 1, 'citymed', 'city123'),
(1002, 'Green Cross Pharmacy', 'GC02', '18 Lake View Road', 'Anna Nagar', 'Chennai', '600040', '9842000002', '', 1, 12, 2, 20000, 15, 0, true, 1, 'greencross', 'green123'),
(1003, 'Lakshmi Medical Stores', 'LM03', '7 Temple Street', 'T Nagar', 'Chennai', '600017', '9842000003', '', 2, 12, 3, 30000, 45, 1000, false, 1, null, null),
(1004, 'Hill View Chemists', 'HV04', '22 Hill Road', 'Gandhi Nagar', 'Chennai', '600020', '', '', 2, 11, 1, 10000, 30, 0, true, 0, null, null);

insert into dbo.product_master (prod_code, prod_name, prod_companyid, prod_mfrcode, prod_mfrshortname, prod_alternatecode, prod_drugname, prod_pack, prod_boxpack,
    prod_recent_mrp, prod_recent_salrate, prod_recent_saltax, prod_offer, prod_stock, prod_recent_expiry, prod_minbillqty, prod_maxbillqty, prod_active) values
(101, 'Paracetamol 500mg Tab', 1, 21, 'MEDLK', 'PCM500', 'Paracetamol', '10 TAB', '10X10', 25.00, 18.50, 2, '10+1', 500, current_date + 540, 1, 500, 1),
(102, 'Amoxicillin 250mg Cap', 1, 22, 'HEALX', 'AMX250', 'Amoxicillin', '10 CAP', '10X10', 60.00, 42.00, 3, '', 200, current_date + 320, 1, 200, 1),
(103, 'Cough Syrup 100ml', 1, 21, 'MEDLK', 'CSY100', 'Dextromethorphan', '100 ML', '1X30', 95.00, 70.00, 3, '', 0, current_date + 250, 1, 50, 1),
(104, 'Vitamin C Chewable Tab', 1, 22, 'HEALX', 'VITC', 'Ascorbic Acid', '15 TAB', '10X15', 40.00, 30.00, 2, '5+1', 80, current_date + 21, 1, 80, 1),
(105, 'Surgical Gloves Medium', 2, 31, 'SURGI', 'GLVM', '', '50 PAIR', '1X10', 130.00, 95.00, 3, '10+1', 1000, current_date + 1100, 1, 100, 1),
(106, 'Cotton Bandage 10cm', 2, 31, 'SURGI', 'BND10', '', '1 ROLL', '1X12', 18.00, 12.00, 2, '', 350, current_date + 1500, 1, 200, 1),
(107, 'Insulin Syringe 1ml', 2, 32, 'CARE', 'SYR1', '', '10 NOS', '10X10', 12.00, 8.00, 3, '100+5', 150, current_date + 900, 10, 150, 1),
(108, 'ORS Sachet Orange', 0, 21, 'MEDLK', 'ORS21', 'Oral Rehydration Salts', '21 GM', '1X25', 22.00, 16.00, 1, '', 300, current_date + 700, 1, 100, 0);

insert into dbo.company_wise_total_stock (cwts_product_code, cwts_company_code, cwts_total_stock) values
(101, 1, 500), (102, 1, 200), (103, 1, 0), (104, 1, 80), (105, 2, 1000), (106, 2, 350), (107, 2, 150), (108, 1, 120), (108, 2, 180);

insert into dbo.configuration (conf_name, conf_value, conf_caption) values
('WOdefaultCompany', '1', 'Default company'),
('WOCompanyid', '1,2', 'Companies taking web orders'),
('WOdntShowRate', '0', 'Do not show the sale rate'),
('WOmaxorderline', '25', 'Maximum items in one order'),
('AllowExpiryDaysSA', '30', 'Least days to expiry an item may be sold with'),
('WODontAllowdExpiryItem', '1', 'Do not allow items expiring within those days'),
('WOShowalertMsg', '1', 'Alert customers whose credit days are exceeded'),
('WODonotAllowZeroStock', '1', 'Do not allow ordering items without stock'),
('WODonotAllowOrderQtyGreaterThanTotalStock', '0', 'Do not allow an order quantity above the stock'),
('WOShowOSAmountInOrderPage', '1', 'Show the outstanding amount in the order page');

insert into dbo.wo_user_configuration (wuc_id, wuc_caption, wuc_value, wuc_affect_detail_table) values
(1, 'Product entry in descending order', '0', 1),
(14, 'Product LOV shows stock items only', '0', 0),
(16, 'Quantity in the LOV as In Stock / No Stock', '0', 0),
(17, 'Show the available stock column in the order page', '1', 0),
(18, 'LOV search by alternate code and product name', '1', 0),
(19, 'Printed Excel download', '0', 0),
(31, 'Show the drug name in the LOV', '1', 0),
(33, 'Show negative balance', '0', 0),
(37, 'Enable WebOrder Scheduling', '1', 0),
(38, 'Schedule Time', '18:00', 0),
(39, 'Schedule Content', 'Orders placed after 6 PM are processed on the next working day.', 0),
(42, 'Save the cart directly', '0', 1),
(43, 'Display the order value', '1', 0),
(46, 'Minimum order value', '0', 0),
(47, 'Credit days exceeded lock (C customer, E executive, B both, H none)', 'C', 0),
(48, 'Split orders by maximum number of items', '0', 0),
(50, 'Web order page URL', 'http://127.0.0.1:8080/Stockorder.aspx', 0);

insert into dbo.wo_user_configuration (wuc_id, wuc_caption, wuc_type, wuc_mobile_position, wuc_mobile_url, wuc_mobile_url_argument, wuc_mobile_home_screen, wuc_mobile_screen_landscape, wuc_mobile_user_types) values
(101, 'Place Order', 'M', 1, 'PlaceOrder', '', true, false, 'C,R,RCM'),
(102, 'Order Status', 'M', 2, 'OrderList', '', true, false, 'C,R,RCM'),
(103, 'Outstanding', 'M', 3, 'OutstandingSummary', '', true, false, 'C,R,RCM'),
(104, 'Receipt', 'M', 4, 'PlaceReceipt', '', true, false, 'R,RCM'),
(105, 'Bills', 'M', 5, 'BillList', '', false, false, 'C,R,RCM'),
(106, 'Bill Summary', 'M', 6, 'BillSummaryList', '', false, false, 'R,RCM'),
(107, 'Credit Days Exceeded', 'M', 7, 'CreditDaysExceedCustomers', '', false, false, 'R,RCM'),
(108, 'Stock', 'M', 8, 'ProductList', '', false, true, 'C,R,RCM'),
(109, 'UPI Payment', 'M', 9, 'UPIBarcode', '', false, false, 'R,RCM');

insert into dbo.wo_user_configuration_detail (wucd_wuc_id, wucd_user_id, wucd_value) values (1, 1001, '0'), (42, 1001, '1'), (1, 11, '1'), (42, 11, '0');

insert into dbo.web_lov_framework_detail values
(1, 'Product Code', true), (2, 'Product Name', true), (3, 'Pack', true), (4, 'Rate', true), (5, 'MRP', true), (6, 'Stock', true), (7, 'Offer', true), (13, 'Box Pack', true);

insert into dbo.web_scroll_setting (wss_id, wss_title, wss_message, wss_from_date, wss_to_date, wss_active, wss_order) values
(1, 'Welcome', 'Welcome to Sunrise web ordering. Orders placed before 6 PM are dispatched the same day.', current_date - 30, current_date + 365, 1, 1),
(2, 'Paracetamol offer', 'Paracetamol 500mg Tab: 10+1 free for the next two weeks.', current_date - 5, current_date + 14, 1, 2),
(3, 'Holiday', 'Dispatch was closed for the festival holidays.', current_date - 60, current_date - 45, 0, 3);

insert into dbo.mobile_data_sync_api_setting (mdsas_id, mdsas_name, mdsas_api_url_name, mdsas_order, mdsas_ismandatory, mdsas_login_sync_ismandatory, mdsas_opp_mdsas_id) values
(1, 'Company', 'GetCompanyDetails', 1, true, true, 0),
(2, 'Configuration', 'GetConfigurationData', 2, true, true, 0),
(3, 'Customer', 'GetCustomerDetails', 3, true, true, 0),
(4, 'Product', 'GetProductDetails', 4, true, true, 0),
(5, 'Outstanding', 'GetOutstandingSummary', 5, true, false, 3),
(6, 'Customer Transaction History', 'GetCustomerTransactionHistory', 6, false, false, 3),
(7, 'Company Wise Stock', 'GetCompanyWiseTotalStock', 7, false, false, 4),
(8, 'Order Sequence', 'GetUserOrderSeqNumber', 8, true, true, 0),
(9, 'Area', 'GetAreaDetails', 9, false, false, 0),
(10, 'Scroll Message', 'GetScrollMessage', 10, false, false, 0),
(11, 'Sync Settings', 'GetMobileOfflineDataSyncSettings', 11, true, true, 0);

-- Sales orders: one billed web order of 1001, one pending mobile-app order of rep 12 for 1003.
insert into dbo.salesorder_header (soh_seqno, soh_companyid, soh_tranyear, soh_billno, soh_billdate, soh_customercode, soh_name, soh_amount, soh_remarks,
    soh_visittype, soh_userid, soh_generatedby, soh_weborderno, soh_weborderdate, soh_latitude, soh_longitude, soh_order_location, soh_group_seqno, soh_data_uploaded_in_crm) values
(1, 1, '2026-2027', 1, current_date - 21, 1001, '', 1286.25, 'Deliver before noon', 'W', 1001, 'C', '', null, '', '', '', '1~1~2026-2027', 1),
(1, 2, '2026-2027', 1, current_date - 1, 1003, '', 179.20, '', 'VD', 12, 'R', '12-1', current_date - 1, '13.0418', '80.2341', 'T Nagar, Chennai', '', 0);

insert into dbo.salesorder_detail (sod_seqno, sod_companyid, sod_tranyear, sod_sno, sod_prod_code, sod_qty, sod_free, sod_rate, sod_srate, sod_mrp, sod_baseunit,
    sod_taxcode, sod_taxpercent, sod_taxamount, sod_amount, sod_billed_qty, sod_billed_free) values
(1, 1, '2026-2027', 1, 101, 50, 0, 18.50, 18.50, 25.00, 1, 2, 5, 46.25, 971.25, 50, 0),
(1, 1, '2026-2027', 2, 104, 10, 0, 30.00, 30.00, 40.00, 1, 2, 5, 15.00, 315.00, 10, 0),
(1, 2, '2026-2027', 1, 107, 20, 0, 8.00, 8.00, 12.00, 1, 3, 12, 19.20, 179.20, 0, 0);

insert into dbo.sales_invoice_detail (sid_seqno, sid_companyid, sid_tranyear, sid_billno, sid_billdate, sid_cust_code, sid_billamount, sid_ordertype, sid_order_seqno) values
(1, 1, '2026-2027', '501', current_date - 56, 1002, 858.90, 'Counter', 0),
(2, 1, '2026-2027', '502', current_date - 20, 1001, 1286.25, 'Web Order', 1),
(3, 1, '2026-2027', '503', current_date - 14, 1001, 235.20, 'Counter', 0),
(1, 2, '2026-2027', '201', current_date - 10, 1003, 1316.00, 'Counter', 0);

insert into dbo.sales_invoice_item (sii_seqno, sii_companyid, sii_tranyear, sii_sno, sii_prod_code, sii_batchno, sii_expiry, sii_qty, sii_free, sii_rate, sii_mrp, sii_taxpercent, sii_amount) values
(1, 1, '2026-2027', 1, 101, 'PC2411', current_date + 540, 20, 2, 18.50, 25.00, 5, 388.50),
(1, 1, '2026-2027', 2, 102, 'AX0907', current_date + 320, 10, 0, 42.00, 60.00, 12, 470.40),
(2, 1, '2026-2027', 1, 101, 'PC2411', current_date + 540, 50, 5, 18.50, 25.00, 5, 971.25),
(2, 1, '2026-2027', 2, 104, 'VC0112', current_date + 21, 10, 0, 30.00, 40.00, 5, 315.00),
(3, 1, '2026-2027', 1, 102, 'AX0907', current_date + 320, 5, 0, 42.00, 60.00, 12, 235.20),
(1, 2, '2026-2027', 1, 105, 'GL2203', current_date + 1100, 10, 1, 95.00, 130.00, 12, 1064.00),
(1, 2, '2026-2027', 2, 106, 'BD1805', current_date + 1500, 20, 0, 12.00, 18.00, 5, 252.00);

insert into dbo.outstanding_detail (osd_companycode, osd_tranyear, osd_seqno, osd_vouchertype, osd_transtype, osd_voucherno, osd_voucherdate, osd_duedate, osd_cus_code, osd_billamount, osd_balance) values
(1, '2026-2027', 1, 'SB', 'Sales Invoice', '501', current_date - 56, current_date - 41, 1002, 858.90, 858.90),
(1, '2026-2027', 2, 'SB', 'Sales Invoice', '502', current_date - 20, current_date + 10, 1001, 1286.25, 786.25),
(1, '2026-2027', 3, 'SB', 'Sales Invoice', '503', current_date - 14, current_date + 16, 1001, 235.20, 235.20),
(1, '2026-2027', 1, 'SR', 'Sales Return', 'SR1', current_date - 7, null, 1001, 97.13, -97.13),
(2, '2026-2027', 1, 'SB', 'Sales Invoice', '201', current_date - 10, current_date + 35, 1003, 1316.00, 1316.00);

insert into dbo.mob_appreceipt (map_rno, map_companyid, map_tranyear, map_date, map_cus_code, map_userid, map_paytype, map_amount, map_rowno, map_remarks, map_refno, map_source, map_status) values
(1, 1, '2026-2027', current_date - 12, 1001, 11, 0, 500.00, 1, '502~1286.25', '502~1286.25~500~1~2~SB', 'MB', 1);

insert into dbo.customer_top_transaction_history (ctth_customercode, ctth_customername, ctth_trantype, ctth_trannumber, ctth_trandate, ctth_tranamount, ctth_refdate, ctth_refnumber, ctth_remarks, ctth_companyid) values
(1002, 'Green Cross Pharmacy', 'Sales Invoice', '501', current_date - 56, 858.90, null, null, '', 1),
(1001, 'City Medicals', 'Sales Invoice', '502', current_date - 20, 1286.25, current_date - 21, '1', 'Web order 1', 1),
(1001, 'City Medicals', 'Sales Invoice', '503', current_date - 14, 235.20, null, null, '', 1),
(1001, 'City Medicals', 'Receipt', '1', current_date - 12, 500.00, current_date - 20, '502', 'Cash collected by Ravi Kumar', 1),
(1001, 'City Medicals', 'Sales Return', 'SR1', current_date - 7, 97.13, current_date - 20, '502', '5 x Paracetamol 500mg Tab', 1),
(1003, 'Lakshmi Medical Stores', 'Sales Invoice', '201', current_date - 10, 1316.00, null, null, '', 2);

insert into dbo.user_order_sequence_master (uosm_user_type, uosm_user_id, uosm_seqno) values ('R', 12, 1);

insert into dbo.cookies_data (cd_loginid, cd_header_value, cd_detail_value, cd_screen_tag) values (1001, '1001~City Medicals', '[{"C":"102","Q":2.0}]', 'WO');
