using System;
using System.Collections;
using System.Collections.Specialized;

namespace SolvoTro.License
{
    /// <summary>
    /// Class used to track which license permissions in use. Ensures that license permits
    /// are handled on a object scope rather than a method scope (which prevents an object like
    /// a DAO from having a single license as an instance member and simply calling InUsePermission()
    /// every time it needs the license system validated on it).
    /// </summary>
    public class PermissionCookie : IDisposable
    {
        private AppLicense _License;
        private StringCollection _Permissions = new StringCollection();
        private ArrayList _Cookies = new ArrayList();
        private bool  _Disposed;

        public PermissionCookie(AppLicense lic, string perm)
        {
            _License = lic;
            AddPermission(perm);
        }

        /// <summary>
        /// Leaves the license null, so Dispose releases only the linked children's permissions; any
        /// permission added here is cleared with no release.
        /// </summary>
        internal PermissionCookie()
        {
		}

		/// <summary>
		/// Link to a parent cookie, so that we can read this cookie, and 
		/// it's children.
		/// </summary>
		/// <param name="cookie">permission cookie to reference.</param>
        internal void AddCookie(PermissionCookie cookie)
        {
            if (this._Disposed) throw new InvalidOperationException("Can not add a cookie to PermissionCookie after it has been disposed.");

            this._Cookies.Add(cookie);
        }

        internal AppLicense License
        {
            get { 
                if (this._Disposed) throw new InvalidOperationException("Can not inquiry on the PermissionCookie after it has been disposed.");
                return _License; 
            }
        }

        internal void AddPermission(string perm)
        {
            if (this._Disposed) throw new InvalidOperationException("Can not add a permission to PermissionCookie after it has been disposed.");

            this._Permissions.Add(perm);
        }

        /// <summary>
        /// Holds are tied to the object's lifetime, so an undisposed cookie still hands its
        /// permissions back when collected.
        /// </summary>
        ~PermissionCookie()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_Disposed) return;

            // Set before anything is released, so a second call, such as the finalizer running
            // after an explicit Dispose, returns at once and nothing is released twice.
            _Disposed = true;

            //because we are pulling these from the destructor, there is 
            //no guarantee that any of the memebers are related to, will exist
            //at the time we try to run this code in the destructor. So get local
            //copies and then do our version of a safe dispose in each 
            //section by switinging to their local copies instead of the instance copies.
            try
            {
                ArrayList c = _Cookies;
                if (c != null)
                {
                    // Children go first, and each one releases its own permissions against its own
                    // license.
                    foreach (PermissionCookie cookie in _Cookies)
                        cookie.Dispose();

                    c.Clear();
                }

                AppLicense lic = _License;
                if (lic != null)
                {
                    StringCollection p = _Permissions;
                    if (p != null)
                    {
                        // One release per stored entry, so a permission added twice is released
                        // twice.
                        foreach (string perm in p)
                            lic.ReleasePermission(perm);

                        p.Clear();
                    }

                    _License = null;
                 }
            }
            catch
            {
                //dont throw it right now, this finalizer seems to sometimes
                // get run after the license has been disposed (bad object reference)
                // and shutdown is running fine so just let it get by ok.
            }
        }

    }
}
