using System;
using Newtonsoft.Json;

/// <summary>
/// The objects the site posts to the CRM service (crmservice.svc) and reads back, and their JSON.
/// Dates go in the WCF form "\/Date(ms+zone)\/" that the service reads.
/// </summary>
public static class CRMDataContract
{
    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };

    // SaveWebOrderSummary: one placed order group.
    public class objWebOrderSummary
    {
        public long cwos_crm_cust_code;
        public string cwos_order_data;
        public double cwos_soh_amount;
        public DateTime cwos_soh_billdate;
        public long cwos_soh_customercode;
        public string cwos_soh_customer_information;
        public string cwos_soh_group_seqno;
        public long cwos_soh_timestamp_value;
        public string cwos_soh_tranyear;
        public string cwos_soh_billno_collection;
    }

    // SaveWebServerSettingDetail: the site's address and database, registered for its CRM customer code.
    public class objWebServerSettingDetail
    {
        public bool ccwsd_active;
        public int ccwsd_ccwsh_id;
        public long ccwsd_crm_cust_code;
        public long ccwsd_crm_id;
        public string ccwsd_database_name;
        public bool ccwsd_local_server;
        public string ccwsd_main_url;
        public string ccwsd_service_url;
        public string ccwsd_sql_instance;
        public string ccwsd_sql_password;
        public string ccwsd_sql_port;
        public string ccwsd_sql_server;
        public string ccwsd_sql_user;
        public string ccwsh_name;
        public bool DontReplaceCompanyDetail;
    }

    // crmLicenseInfo: the request for the customer's licence information.
    public class objActivationResponce
    {
        public long CustomerId;
        public int OTPTagID;
    }

    // GetCRMLogin: the sign-in, answered with Error and Message.
    public class objCRMLogin
    {
        public string UserName;
        public string Password;
        public bool Error;
        public string Message;
    }

    public static string objWebOrderSummary_To_JSON(objWebOrderSummary obj)
    {
        return JsonConvert.SerializeObject(obj, settings);
    }

    public static string objWebServerSettingDetail_To_JSON(objWebServerSettingDetail obj)
    {
        return JsonConvert.SerializeObject(obj, settings);
    }

    public static string objActivationResponce_To_JSON(objActivationResponce obj)
    {
        return JsonConvert.SerializeObject(obj, settings);
    }

    public static objActivationResponce json_To_objActivationResponce(string json)
    {
        return JsonConvert.DeserializeObject<objActivationResponce>(json, settings);
    }

    public static string objCRMLogin_To_JSON(objCRMLogin obj)
    {
        return JsonConvert.SerializeObject(obj, settings);
    }

    public static objCRMLogin json_To_objCRMLogin(string json)
    {
        return JsonConvert.DeserializeObject<objCRMLogin>(json, settings);
    }
}
