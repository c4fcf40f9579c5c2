/*
 * Gathers user-environment settings for the UI through Windows calls: the user's nation geo ID,
 * screen DPI, high-contrast mode and whether the user is an administrator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Business.DataAccess.Interfaces;
using System.Windows;
using Entity;

namespace Business.DataAccess
{
    public class UserSettingsData : Data, IUserSettingsData
    {
        private const int GEO_FRIENDLYNAME = 8;

        /// <summary>
        /// Values passed to GetUserGeoID; only Nation is used here.
        /// </summary>
        private enum GeoClass : int
        {
            Nation = 16,
            Region = 14
        }

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 GetUserGeoID(GeoClass geoClass);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);

        public enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90
        }

        public int GetMachineCurrentLocation()
        {
            return GetUserGeoID(GeoClass.Nation);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        public bool IsUserAdministrator()
        {
            return Util.IsUserAdministrator();
        }

        /// <summary>
        /// DPI Value login LSC UI:
        /// default 96 DPI
        /// medium 120 DPI
        /// larger 144 DPI
        /// extralarge 192 DPI
        /// </summary>
        public float GetDPI()
        {
            List<int> listDPIs = new List<int>() { 96, 120, 144, 192 };
            // Gets a device context for the whole screen. It is released before the result is
            // computed, so no handle stays open.
            var hdc = GetDC(IntPtr.Zero);
            var x = GetDeviceCaps(hdc, (int)DeviceCap.LOGPIXELSX);
            var y = GetDeviceCaps(hdc, (int)DeviceCap.LOGPIXELSY);
            ReleaseDC(IntPtr.Zero, hdc);
            // The larger of the horizontal and vertical pixels per logical inch is passed, with
            // the four listed values, to Util.DefineCloserInteger.
            return x > y ? Util.DefineCloserInteger(x, listDPIs) : Util.DefineCloserInteger(y, listDPIs);
        }

        public bool GetHighContrastConfig()
        {
            // Reflects the system setting at the time of the call; nothing is cached.
            return SystemParameters.HighContrast;
        }
  }
}
