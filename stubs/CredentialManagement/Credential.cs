// Stands in for the CredentialManagement library: a generic credential in the Windows credential store,
// read and written through advapi32 CredRead/CredWrite. The password is kept as UTF-16 text.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CredentialManagement
{
    // Values are the store's CRED_PERSIST values.
    public enum PersistanceType
    {
        /// <summary>
        /// Only LocalComputer is defined here, while the library's enum also has Session (1) and
        /// Enterprise (3).
        /// </summary>
        LocalComputer = 2,
    }

    public class Credential
    {
        private const int CRED_TYPE_GENERIC = 1;

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; }

        public bool Load()
        {
            if (!CredRead(Target, CRED_TYPE_GENERIC, 0, out IntPtr handle))
                return false;
            try
            {
                NativeCredential native = (NativeCredential)Marshal.PtrToStructure(handle, typeof(NativeCredential));
                Username = native.UserName;
                Password = native.CredentialBlobSize == 0 ? string.Empty : Marshal.PtrToStringUni(native.CredentialBlob, native.CredentialBlobSize / 2);
                PersistanceType = (PersistanceType)native.Persist;
                return true;
            }
            finally
            {
                CredFree(handle);
            }
        }

        public bool Save()
        {
            byte[] blob = Encoding.Unicode.GetBytes(Password ?? string.Empty);
            NativeCredential native = new NativeCredential
            {
                Type = CRED_TYPE_GENERIC,
                TargetName = Target,
                UserName = Username,
                CredentialBlobSize = blob.Length,
                CredentialBlob = Marshal.AllocHGlobal(blob.Length),
                Persist = (int)PersistanceType,
            };
            try
            {
                Marshal.Copy(blob, 0, native.CredentialBlob, blob.Length);
                return CredWrite(ref native, 0);
            }
            finally
            {
                Marshal.FreeHGlobal(native.CredentialBlob);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite([In] ref NativeCredential credential, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern void CredFree(IntPtr buffer);
    }
}
