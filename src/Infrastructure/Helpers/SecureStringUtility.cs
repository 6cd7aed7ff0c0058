/*
 * Converts between SecureString and an ordinary string. ToUnsecureString copies the secret into
 * unmanaged memory and builds a managed string from it. The unmanaged copy is then zeroed and
 * freed in finally, even when reading fails. ToSecureString appends the characters one by one and
 * seals the result.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public static class SecureStringUtility
    {
        public static string ToUnsecureString(SecureString secureString)
        {
            IntPtr unmanagedStr = IntPtr.Zero;
            try
            {
                unmanagedStr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedStr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedStr);
            }
        }

        public static SecureString ToSecureString(this string value)
        {
            SecureString secure = new SecureString();
            // A null value throws here before any SecureString content exists.
            foreach (char ch in value)
            {
                secure.AppendChar(ch);
            }

            // Sealed, so any later AppendChar on the result throws InvalidOperationException.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
