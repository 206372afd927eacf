using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Web;

/// <summary>
/// The site's settings file, WebOrder.ini in the site root: the CRM and barcode addresses, the
/// database connections and the order and maintenance switches, as [Section] and Key=Value lines.
/// </summary>
public static class WebConfigINI
{
    public enum SectionName
    {
        GeneralConfig,
        WebOrderConnection,
        WebOrderConfig,
        WebManual,
        Default
    }

    public enum SettingName
    {
        CrmUrl,
        BarcodeUrl,
        DataSyncMaxRows,
        WriteLogDataCollection,
        WebMaintenance,
        Maintenance,
        MaintenanceTitle,
        MaintenanceContent
    }

    public const string FileName = "WebOrder.ini";

    // The folder the INI file lives in: the site root when hosted; otherwise the assembly's folder.
    public static readonly string path = findPath();

    private static readonly object fileLock = new object();

    private static string findPath()
    {
        string folder = null;
        try { folder = HttpRuntime.AppDomainAppPath; }
        catch { }
        if (string.IsNullOrEmpty(folder))
            folder = Path.GetDirectoryName(typeof(WebConfigINI).Assembly.Location);
        return folder.TrimEnd('/', '\\');
    }

    private static string iniFile
    {
        get { return Path.Combine(path, FileName); }
    }

    /// <summary>The setting's value, "" when the file, section or key is absent.</summary>
    public static string value(SectionName section, SettingName setting)
    {
        return read(section.ToString(), setting.ToString());
    }

    /// <summary>Sets the key in its section, adding the key or the section when absent.</summary>
    public static void write(SectionName section, SettingName setting, string settingValue)
    {
        lock (fileLock)
        {
            List<string> lines = File.Exists(iniFile) ? new List<string>(File.ReadAllLines(iniFile)) : new List<string>();
            string current = "";
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (current.Equals(section.ToString(), StringComparison.OrdinalIgnoreCase))
                        insertAt = i + 1;
                }
                else if (current.Equals(section.ToString(), StringComparison.OrdinalIgnoreCase) && line.Length > 0)
                {
                    insertAt = i + 1;
                    if (keyOf(line).Equals(setting.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = setting + "=" + settingValue;
                        File.WriteAllLines(iniFile, lines.ToArray());
                        return;
                    }
                }
            }
            if (insertAt < 0)
            {
                lines.Add("");
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, setting + "=" + settingValue);
            File.WriteAllLines(iniFile, lines.ToArray());
        }
    }

    private static string keyOf(string line)
    {
        int i = line.IndexOf('=');
        return line.StartsWith(";") || line.StartsWith("#") || i < 0 ? "" : line.Substring(0, i).Trim();
    }

    private static string read(string section, string key)
    {
        lock (fileLock)
        {
            if (!File.Exists(iniFile))
                return "";
            string current = "";
            foreach (string raw in File.ReadAllLines(iniFile))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (current.Equals(section, StringComparison.OrdinalIgnoreCase) && keyOf(line).Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }
    }

    /// <summary>
    /// One database connection section: Server, Instance, Port, Database, UserId and Password kept
    /// plain in the INI. The encrypted login is only for registering the site with the CRM.
    /// </summary>
    public class SQLConnectionMember
    {
        public bool IsException;
        public string Server = "";
        public string Instance = "";
        public string Port = "";
        public string Database = "";
        public string UserId = "";
        public string Password = "";

        public string EncryptUserId
        {
            get { return CryptoEngineForLicense.Encrypt(UserId); }
        }

        public string EncryptPassword
        {
            get { return CryptoEngineForLicense.Encrypt(Password); }
        }

        // Data Source=server[\instance][,port];Initial Catalog=database;User ID=user;Password=password
        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
                sb.DataSource = Server + (Instance.Length > 0 ? "\\" + Instance : "") + (Port.Length > 0 ? "," + Port : "");
                sb.InitialCatalog = Database;
                sb.UserID = UserId;
                sb.Password = Password;
                return sb.ConnectionString;
            }
        }
    }

    /// <summary>The section's connection settings; IsException when they can't be read or lack server or database.</summary>
    public static SQLConnectionMember getDatabaseConnetionMember(SectionName section)
    {
        SQLConnectionMember db = new SQLConnectionMember();
        try
        {
            db.Server = read(section.ToString(), "Server");
            db.Instance = read(section.ToString(), "Instance");
            db.Port = read(section.ToString(), "Port");
            db.Database = read(section.ToString(), "Database");
            db.UserId = read(section.ToString(), "UserId");
            db.Password = read(section.ToString(), "Password");
            db.IsException = db.Server.Length == 0 || db.Database.Length == 0;
        }
        catch (Exception ex)
        {
            db.IsException = true;
            Log.writeLog(ex);
        }
        return db;
    }

    /// <summary>The section's SqlClient connection string, "" when its settings can't be had.</summary>
    public static string DatabaseConnetion(SectionName section)
    {
        SQLConnectionMember db = getDatabaseConnetionMember(section);
        return db.IsException ? "" : db.ConnectionString;
    }
}
