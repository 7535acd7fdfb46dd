using System;
using System.Collections;

namespace SolvoTro.License
{
    /// <summary>
    /// Counts the permissions in use. An object takes a permission with InUsePermission and keeps
    /// the returned PermissionCookie for its lifetime; disposing the cookie releases it.
    /// </summary>
    public class AppLicense
    {
        private Hashtable _InUse = new Hashtable();

        public PermissionCookie InUsePermission(string perm)
        {
            lock (_InUse.SyncRoot)
            {
                _InUse[perm] = InUseCount(perm) + 1;
            }
            return new PermissionCookie(this, perm);
        }

        public void ReleasePermission(string perm)
        {
            lock (_InUse.SyncRoot)
            {
                _InUse[perm] = InUseCount(perm) - 1;
            }
        }

        public int InUseCount(string perm)
        {
            lock (_InUse.SyncRoot)
            {
                return _InUse.ContainsKey(perm) ? (int)_InUse[perm] : 0;
            }
        }
    }
}
