// Stands in for the maker's service pack (WOServicePack.exe) that OrderService.WOServicePackApply downloads
// from the CRM server and runs: it appends a line with the time it ran to WOServicePack.ran in its working folder.
using System;
using System.IO;

class Program
{
    static void Main()
    {
        File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "WOServicePack.ran"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ran " + typeof(Program).Assembly.Location + Environment.NewLine);
    }
}
