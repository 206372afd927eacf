<%@ Page Language="C#" %>
<%-- Where Stockorder.aspx sends users while WebManual's WebMaintenance is 1: the notice kept in the INI. --%>
<!DOCTYPE html>
<html>
<head><title>Maintenance</title></head>
<body>
    <h2><%: WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.MaintenanceTitle) %></h2>
    <p><%: WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.MaintenanceContent) %></p>
</body>
</html>
