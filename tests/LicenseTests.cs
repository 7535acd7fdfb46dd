/*
 * A single test traces permission counts through cookies that hold an added permission and a child
 * cookie, and that are disposed twice.
 */
using System;
using SolvoTro.License;
using Xunit;

namespace SolvoTro.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void DisposeReleasesEachEntryOnceAndChildrenWithTheParent()
        {
            AppLicense lic = new AppLicense();
            PermissionCookie cookie = lic.InUsePermission("Search");
            cookie.AddPermission("Search");
            // Kept alive to the end: a collected cookie hands its permission back.
            PermissionCookie other = lic.InUsePermission("Search");
            PermissionCookie child = lic.InUsePermission("Export");
            cookie.AddCookie(child);
            // The count is 2: one from cookie and one from other. AddPermission of Search did not
            // raise the count.
            Assert.Equal(2, lic.InUseCount("Search"));

            cookie.Dispose();
            // Disposing cookie drops Search from 2 to 0 even though other is still alive, and it
            // releases the child's Export.
            Assert.Equal(0, lic.InUseCount("Search"));
            Assert.Equal(0, lic.InUseCount("Export"));

            // A second Dispose, and disposing the already released child, leave both counts at 0.
            cookie.Dispose();
            child.Dispose();
            Assert.Equal(0, lic.InUseCount("Search"));
            Assert.Equal(0, lic.InUseCount("Export"));
            GC.KeepAlive(other);
        }
    }
}
