using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using BelsaRen.Configs;
using log4net;

namespace BelsaRen.Utils
{
    public static class CertUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CertUtils));

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// 文件的 Authenticode 签名有效, 且签名者在 Config.DigitalSignatureSigners 中时返回 true.
        /// 文件没有签名时抛出 CryptographicException.
        /// </summary>
        public static bool VerifySignature(string path)
        {
            var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            var signerName = signer.GetNameInfo(X509NameType.SimpleName, false);
            if (!Config.DigitalSignatureSigners.Contains(signerName))
            {
                Log.Warn("签名者不在可信列表中: " + signerName);
                return false;
            }

            var fileInfo = new WinTrustFileInfo { FilePath = path };
            var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new WinTrustData { FileInfo = fileInfoPtr };
                var result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, data);
                Log.Info($"WinVerifyTrust: 0x{result:X8}");
                return result == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            public int StructSize = Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string FilePath;
            public IntPtr FileHandle = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustData
        {
            public int StructSize = Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SipClientData = IntPtr.Zero;
            public int UIChoice = 2; // WTD_UI_NONE
            public int RevocationChecks = 0; // WTD_REVOKE_NONE
            public int UnionChoice = 1; // WTD_CHOICE_FILE
            public IntPtr FileInfo;
            public int StateAction = 0;
            public IntPtr StateData = IntPtr.Zero;
            public string UrlReference;
            public int ProvFlags = 0;
            public int UIContext = 0;
            public IntPtr SignatureSettings = IntPtr.Zero;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, WinTrustData data);
    }
}
