/*
 * Checks and repairs whether the built-in Guests group holds the deny-network-logon user right,
 * reading and changing the local LSA policy through P/Invoke instead of through exported policy
 * files. Check and Repair each build the Guests SID and pass it, with the right's name, to a
 * static method of the nested LsaSecurityWrapper. Each wrapper method opens its own policy handle
 * and copies the SID into unmanaged memory. It then packs the right name into a one-element
 * LSA_UNICODE_STRING array and makes one LSA call. Finally it closes the handle and frees the SID,
 * and only then turns a nonzero status into a Win32Exception. The static methods share no state,
 * so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// Check succeeds only when the Guests SID does not hold SeDenyNetworkLogonRight; Repair takes
    /// the right away from that SID.
    /// </summary>
    public class LpDenyUserEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            // Uses the same sImg value as the other local-policy detectors in these files.
            sImg = "LocalPolicy";

        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                // BuiltinGuestsSid is a group SID that needs no domain, so the domain argument is
                // null; the SID checked is the built-in Guests group.
                var sid = new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, null);
                // True only when the Guests SID is among the accounts LSA lists for this right;
                // when no account holds the right at all, the result is false rather than an
                // exception.
                var isExists = LsaSecurityWrapper.QueryAccountRight(sid, "SeDenyNetworkLogonRight");
                // Holding the deny right counts as a failed check, so IsSuccessful is false while
                // WorkStatus below still records that the query ran.
                if (isExists)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("“拒绝从网络访问这台计算机”，未去掉Guest用户");
                }
                else
                {
                    workResult.IsSuccessful = true;
                    workResult.Message.Add("“拒绝从网络访问这台计算机”，已去掉Guest用户");
                }
                // WorkStatus true means the LSA query completed, whether or not the setting
                // passed.
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LpDenyUserEnvDetector->Check", ex);
                // Messages are cleared so a failed run carries only ErrorMessage, which holds
                // ex.ToString(), including the exception type and stack trace.
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "检查拒绝从网络访问这台计算机发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                var sid = new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, null);
                // Throws if either LsaOpenPolicy or LsaRemoveAccountRights returns a nonzero
                // status; on success no message is added.
                LsaSecurityWrapper.RemoveAccountRights(sid, "SeDenyNetworkLogonRight");
                workResult.IsSuccessful = true;
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LpDenyUserEnvDetector->Repair:", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "修复拒绝从网络访问这台计算机发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }

        public sealed class LsaSecurityWrapper
        {
            private const uint STATUS_ACCESS_DENIED = 0xc0000022;
            private const uint STATUS_INSUFFICIENT_RESOURCES = 0xc000009a;
            private const uint STATUS_NO_MEMORY = 0xC0000017;
            /// <summary>
            /// STATUS_NO_MORE_ENTRIES is the status QueryAccountRight treats as an empty holder
            /// list rather than an error.
            /// </summary>
            private const uint STATUS_NO_MORE_ENTRIES = 0xC000001A;

            private IntPtr lsaHandle;
            /// <summary>
            /// Passing null for SystemName opens the local machine's policy; the uint result is an
            /// NTSTATUS where 0 means success.
            /// </summary>
            [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true),
             SuppressUnmanagedCodeSecurity]
            internal static extern uint LsaOpenPolicy(LSA_UNICODE_STRING[] SystemName,
                                                      ref LSA_OBJECT_ATTRIBUTES ObjectAttributes,
                                                      Int32 AccessMask,
                                                      out IntPtr PolicyHandle);
            /// <summary>
            /// On success EnumerationBuffer points to CountReturned consecutive
            /// LSA_ENUMERATION_INFORMATION entries, each holding one SID pointer.
            /// </summary>
            [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true),
             SuppressUnmanagedCodeSecurity]
            internal static extern uint LsaEnumerateAccountsWithUserRight(IntPtr PolicyHandle,
                                                                          LSA_UNICODE_STRING[] UserRights,
                                                                          out IntPtr EnumerationBuffer,
                                                                          out int CountReturned);

            [DllImport("advapi32")]
            internal static extern int LsaNtStatusToWinError(int NTSTATUS);

            [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true),
            SuppressUnmanagedCodeSecurity]
            internal static extern uint LsaAddAccountRights(IntPtr PolicyHandle,
                                                            IntPtr pSID,
                                                            LSA_UNICODE_STRING[] UserRights,
                                                            int CountOfRights
                                                            );
            /// <summary>
            /// When AllRights is true, LSA ignores the UserRights array and removes every right the
            /// account holds.
            /// </summary>
            [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true),
             SuppressUnmanagedCodeSecurity]
            internal static extern uint LsaRemoveAccountRights(IntPtr PolicyHandle,
                                                               IntPtr AccountSid,
                                                               bool AllRights,
                                                               LSA_UNICODE_STRING[] UserRights,
                                                               int CountOfRights);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern uint LsaEnumerateAccountRights(
                     IntPtr PolicyHandle,
                     IntPtr AccountSid,
                     out IntPtr UserRights,
                     out UInt32 CountOfRights
            );

            [DllImport("advapi32")]
            internal static extern int LsaClose(IntPtr PolicyHandle);

            /// <summary>
            /// Length is a byte count, so dividing by CharSize (2) gives the UTF-16 char count; for
            /// example, Length 46 copies 23 chars. The copy length comes from Length, so the native
            /// buffer needs no terminator.
            /// </summary>
            public static string LSAUS2string(LSA_UNICODE_STRING2 lsaus)
            {
                char[] cvt = new char[lsaus.Length / UnicodeEncoding.CharSize];
                Marshal.Copy(lsaus.Buffer, cvt, 0, lsaus.Length / UnicodeEncoding.CharSize);
                String ret = new String(cvt);
                return ret;
            }

            /// <summary>
            /// POLICY_ALL_ACCESS is the mask every wrapper method requests; if the process lacks
            /// that access to the local policy, LsaOpenPolicy returns a nonzero status and the
            /// method throws.
            /// </summary>
            private enum Access : int
            {
                POLICY_READ = 0x20006,
                POLICY_ALL_ACCESS = 0x00F0FFF,
                POLICY_EXECUTE = 0X20801,
                POLICY_WRITE = 0X207F8
            }

            /// <summary>
            /// Grants the named right to the SID using the same open, pack, call, close and free
            /// sequence as RemoveAccountRights. A failure throws a Win32Exception whose message
            /// carries the raw NTSTATUS in decimal; for example, 0xC0000022 appears as 3221225506.
            /// </summary>
            public static void AddAccountRights(SecurityIdentifier sid, string rights)
            {
                IntPtr policyHandle = IntPtr.Zero;
                LSA_OBJECT_ATTRIBUTES systemName = new LSA_OBJECT_ATTRIBUTES
                {
                    RootDirectory = IntPtr.Zero,
                    ObjectName = IntPtr.Zero,
                    Attributes = 0,
                    SecurityDescriptor = IntPtr.Zero,
                    SecurityQualityOfService = IntPtr.Zero,
                    Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES))
                };
                policyHandle = IntPtr.Zero;
                var result = LsaOpenPolicy(null, ref systemName, (int)Access.POLICY_ALL_ACCESS, out policyHandle);
                if (result == 0)//OBJECT_SUCCESS
                {
                    var bytes = new byte[sid.BinaryLength];
                    // GetBinaryForm writes BinaryLength bytes, which are then copied into HGlobal
                    // memory because the LSA functions take a native SID pointer.
                    sid.GetBinaryForm(bytes, 0);

                    var pSid = Marshal.AllocHGlobal(sid.BinaryLength);
                    Marshal.Copy(bytes, 0, pSid, sid.BinaryLength);

                    var rights_ = new LSA_UNICODE_STRING[1];

                    var rights_unicodeString = new LSA_UNICODE_STRING();
                    rights_unicodeString.Buffer = rights;
                    // Length is bytes without the terminator, and MaximumLength adds one char;
                    // SeDenyNetworkLogonRight (23 chars) gives 46 and 48. A name longer than 32767
                    // chars would wrap the ushort.
                    rights_unicodeString.Length = (ushort)(rights.Length * sizeof(char));
                    rights_unicodeString.MaximumLength = (ushort)((rights.Length + 1) * sizeof(char));
                    rights_[0] = rights_unicodeString;


                    result = LsaAddAccountRights(policyHandle, pSid, rights_, 1);
                    // The handle is closed and the SID freed before the status check, so the throw
                    // below does not skip the cleanup.
                    LsaClose(policyHandle);
                    Marshal.FreeHGlobal(pSid);
                    if (result != 0)
                    {
                        throw new System.ComponentModel.Win32Exception("LsaAddAccountRights failed with error code: " + result);
                    }
                }
                else
                {
                    throw new System.ComponentModel.Win32Exception("LsaOpenPolicy failed with error code: " + result);
                }
            }

            /// <summary>
            /// Returns whether the SID is among the holders of the named right. It lists every
            /// account holding the right and compares SIDs, rather than listing the rights of this
            /// SID.
            /// </summary>
            public static bool QueryAccountRight(SecurityIdentifier sid, string rights)
            {
                bool flag = true;
                var policyHandle = IntPtr.Zero;
                LSA_OBJECT_ATTRIBUTES systemName = new LSA_OBJECT_ATTRIBUTES
                {
                    RootDirectory = IntPtr.Zero,
                    ObjectName = IntPtr.Zero,
                    Attributes = 0,
                    SecurityDescriptor = IntPtr.Zero,
                    SecurityQualityOfService = IntPtr.Zero,
                    Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES))
                };
                policyHandle = IntPtr.Zero;
                var result = LsaOpenPolicy(null, ref systemName, (int)Access.POLICY_ALL_ACCESS, out policyHandle);
                if (result == 0)//OBJECT_SUCCESS
                {
                    var bytes = new byte[sid.BinaryLength];
                    sid.GetBinaryForm(bytes, 0);

                    var pSid = Marshal.AllocHGlobal(sid.BinaryLength);
                    Marshal.Copy(bytes, 0, pSid, sid.BinaryLength);

                    var rights_array = new LSA_UNICODE_STRING[1];

                    var rights_unicodeString = new LSA_UNICODE_STRING();
                    rights_unicodeString.Buffer = rights;
                    rights_unicodeString.Length = (ushort)(rights.Length * sizeof(char));
                    rights_unicodeString.MaximumLength = (ushort)((rights.Length + 1) * sizeof(char));
                    rights_array[0] = rights_unicodeString;

                    IntPtr buffer;
                    int count = 0;

                    // When no account holds the right, LSA reports STATUS_NO_MORE_ENTRIES instead
                    // of an empty list; that case leaves flag false and is exempted from the throw
                    // below.
                    result = LsaEnumerateAccountsWithUserRight(policyHandle, rights_array, out buffer, out count);

                    if (result == 0)
                    {
                        // Walks the native buffer entry by entry, advancing b by the marshalled
                        // struct size (one pointer) to reach each SID pointer.
                        var items = new LSA_ENUMERATION_INFORMATION[count];
                        for (int i = 0, b = (int)buffer; i < count; i++)
                        {
                            items[i] =
                            (LSA_ENUMERATION_INFORMATION)Marshal.PtrToStructure((IntPtr)b, typeof(LSA_ENUMERATION_INFORMATION));

                            b += Marshal.SizeOf(typeof(LSA_ENUMERATION_INFORMATION));
                        }
                        // SecurityIdentifier reads each SID from its native pointer, and ==
                        // compares SID values, so a single match makes the result true.
                        flag = items.Any(lsa => new SecurityIdentifier(lsa.PSid) == sid);
                    }
                    else
                    {
                        flag = false;
                    }
                    // Cleanup runs before the status test so that both the return path and the
                    // throw path release the handle and the SID memory.
                    LsaClose(policyHandle);
                    Marshal.FreeHGlobal(pSid);
                    // Any status other than success or the empty-list code throws, so the caller
                    // sees an exception instead of a false result.
                    if (result != 0 && result != STATUS_NO_MORE_ENTRIES)
                    {
                        flag = false;
                        LogHelper.Error("LsaRemoveAccountRights failed with error code: " + result);
                        throw new System.ComponentModel.Win32Exception("LsaEnumerateAccountsWithUserRight failed with error code: " + result);
                    }
                }
                else
                {
                    LogHelper.Error("LsaOpenPolicy failed with error code: " + result);
                    flag = false;
                    throw new System.ComponentModel.Win32Exception("LsaOpenPolicy failed with error code: " + result);
                }
                return flag;
            }
            /// <summary>
            /// Revokes rights from the SID, following the same sequence as AddAccountRights but
            /// calling LsaRemoveAccountRights.
            /// </summary>
            public static void RemoveAccountRights(SecurityIdentifier sid, string rights)
            {
                IntPtr policyHandle = IntPtr.Zero;
                LSA_OBJECT_ATTRIBUTES systemName = new LSA_OBJECT_ATTRIBUTES
                {
                    RootDirectory = IntPtr.Zero,
                    ObjectName = IntPtr.Zero,
                    Attributes = 0,
                    SecurityDescriptor = IntPtr.Zero,
                    SecurityQualityOfService = IntPtr.Zero,
                    Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES))
                };
                policyHandle = IntPtr.Zero;
                var result = LsaOpenPolicy(null, ref systemName, (int)Access.POLICY_ALL_ACCESS, out policyHandle);
                if (result == 0)//OBJECT_SUCCESS
                {
                    var bytes = new byte[sid.BinaryLength];
                    sid.GetBinaryForm(bytes, 0);

                    var pSid = Marshal.AllocHGlobal(sid.BinaryLength);
                    Marshal.Copy(bytes, 0, pSid, sid.BinaryLength);

                    var rights_ = new LSA_UNICODE_STRING[1];

                    var rights_unicodeString = new LSA_UNICODE_STRING();
                    rights_unicodeString.Buffer = rights;
                    rights_unicodeString.Length = (ushort)(rights.Length * sizeof(char));
                    rights_unicodeString.MaximumLength = (ushort)((rights.Length + 1) * sizeof(char));
                    rights_[0] = rights_unicodeString;

                    // Because AllRights is true, this call removes all rights held by the SID, not
                    // just the one passed in rights_.
                    result = LsaRemoveAccountRights(policyHandle, pSid, true, rights_, 1);
                    LsaClose(policyHandle);
                    Marshal.FreeHGlobal(pSid);
                    if (result != 0)
                    {
                        throw new System.ComponentModel.Win32Exception("LsaRemoveAccountRights failed with error code: " + result);
                    }
                }
                else
                {
                    throw new System.ComponentModel.Win32Exception("LsaOpenPolicy failed with error code: " + result);
                }
            }
        }

        /// <summary>
        /// Layout of one entry in the LsaEnumerateAccountsWithUserRight buffer: a single SID
        /// pointer, so its marshalled size equals IntPtr.Size.
        /// </summary>
        private struct LSA_ENUMERATION_INFORMATION
        {
            internal IntPtr PSid;
        }

        /// <summary>
        /// Passed to LsaOpenPolicy with every field zero except Length, which the callers set to
        /// the struct's marshalled size; the field order follows the native layout.
        /// </summary>
        internal struct LSA_OBJECT_ATTRIBUTES
        {
            internal int Length;
            internal IntPtr RootDirectory;
            internal IntPtr ObjectName;
            internal int Attributes;
            internal IntPtr SecurityDescriptor;
            internal IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Buffer is marshalled as a pointer to a UTF-16 copy of the managed string, which lets
        /// callers pass right names as plain strings; it is used for input only.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct LSA_UNICODE_STRING
        {
            internal ushort Length;
            internal ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string Buffer;
        }


        /// <summary>
        /// Variant with a raw Buffer pointer for reading native strings through LSAUS2string, where
        /// Length says how many bytes to copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LSA_UNICODE_STRING2
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        private struct LSA_UNICODE_STRING_withPointer
        {
            internal ushort length;
            internal int[] pwstr;
        }
    }
}
