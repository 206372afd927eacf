namespace GarreDor.Common
{
    /// <summary>
    /// The settings the library works with: the connection string every DatabaseUtil and SaveData call
    /// uses, and the company and financial year a transaction falls back to when its header names none.
    /// </summary>
    public static class GlobalVariables
    {
        public static bool SQLConnectionStringDonotReset;
        public static string SqlConnectionString = "";
        public static int companyCode;
        public static string TranYear = "";
    }

    public enum ApplicationModule
    {
        OrderModule = 1,
        ReceiptModule = 2
    }

    public enum ReceiptPaymentType
    {
        PTCash = 0,
        PTCheque = 1,
        PTCard = 2
    }

    public static class helpFormCollection
    {
        public static class PageCommonObjFormCol
        {
            public const int SalesOrder = (int)ApplicationModule.OrderModule;
        }
    }

    /// <summary>
    /// A named value: a stored-procedure parameter for DatabaseUtil, or extra data for SaveData.
    /// </summary>
    public class KeyValuePair
    {
        public string Key { get; set; }
        public object Value { get; set; }

        public KeyValuePair(string key, object value)
        {
            Key = key;
            Value = value;
        }
    }

    public static class CommonUtil
    {
        /// <summary>
        /// The number in the text, or 0 when it doesn't parse.
        /// </summary>
        public static double ConvertTodouble(string value)
        {
            double result;
            return double.TryParse(value, out result) ? result : 0;
        }

        public static int ConvertToInt(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }
    }
}
