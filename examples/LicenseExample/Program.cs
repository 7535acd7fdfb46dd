using System;
using SolvoTro.License;

namespace LicenseExample
{
    /// <summary>
    /// Takes a permission for the length of a using block and prints how many holds are open.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            AppLicense lic = new AppLicense();
            Console.WriteLine("before: " + lic.InUseCount("Report"));
            using (PermissionCookie cookie = lic.InUsePermission("Report"))
            {
                Console.WriteLine("inside: " + lic.InUseCount("Report"));
            }
            Console.WriteLine("after: " + lic.InUseCount("Report"));
        }
    }
}
