/*
 * Reads values under HKEY_LOCAL_MACHINE and does one of two things with them: it writes them as
 * text files into folders made by Common.MakeOutputFolder, or it copies proxy settings into static
 * fields of Common. Each public method opens keys through GetHKLMKey or GetHKLMSubKeys, which wrap
 * GetKey and GetSubKeys. Those helpers log and return null when a key is missing or unreadable,
 * and the public methods turn that null into false. Values are held as RegistryEntry objects in a
 * SortedList keyed by value name, so files list them in name order, one "Name (Kind) = value" line
 * each. A proxy field in Common is set only while it is still null, so the first value found for a
 * side is kept by later calls.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DocabLogCollector
{
    /// <summary>
    /// どこキャビ設定とレジストリ情報、プログラム情報取得クラス
    /// </summary>
    public class RegistryItem
    {
        /// <summary>
        /// どこキャビ全体設定レジストリ値取得
        /// </summary>
        /// <returns>正常終了:true 異常終了:false</returns>
        public static bool ExportDocabSettings(bool isClient)
        {
            // All three are assigned in both branches below, so these starting values never reach
            // the registry or the file.
            string outputFolderName = "";
            string regDocabPath = "";
            string outputPath = "";
            // isClient picks the output folder, the key path and which set of Common fields is
            // filled. Both sides write a file with the same name, each in its own folder.
            if (isClient)
            {
                outputFolderName = Common.MakeOutputFolder("どこでもキャビネット全体設定（クライアント）");
                // A null folder name makes the method return false before any registry read, so no
                // file is written.
                if (outputFolderName == null) return false;
                // どこキャビ全体設定（クライアント）取得
                regDocabPath = Common.x64Arch ? "SOFTWARE\\Wow6432Node\\IXLARIO CORPORATION\\DocodemoCabinetClient" : "SOFTWARE\\IXLARIO CORPORATION\\DocodemoCabinetClient";
                // The client path was chosen from x64Arch just above, so the client key is looked
                // up in one place only and is never retried.
                outputPath = Path.Combine(outputFolderName, "DocabCommonSetting.txt");
            }
            else
            {
                outputFolderName = Common.MakeOutputFolder("どこでもキャビネット全体設定（サーバー）");
                if (outputFolderName == null) return false;
                // どこキャビ全体設定（サーバー）取得
                regDocabPath = "SOFTWARE\\IXLARIO CORPORATION\\DocodemoCabinetServer";
                outputPath = Path.Combine(outputFolderName, "DocabCommonSetting.txt");
            }

            try
            {
                // GetHKLMKey gives null both when the key is missing and when reading it throws,
                // so either case leads into the fallback below.
                var hklmRegistries = GetHKLMKey(regDocabPath);
                if (hklmRegistries == null)
                {
                    // Only the server side has a second path: on a 64-bit machine its key is
                    // retried under Wow6432Node. regDocabPath is overwritten so that the header
                    // line and the subkey listing below use the path that actually opened.
                    if (!isClient && Common.x64Arch)
                    {
                        regDocabPath = "SOFTWARE\\Wow6432Node\\IXLARIO CORPORATION\\DocodemoCabinetServer";
                        hklmRegistries = GetHKLMKey(regDocabPath);
                        if (hklmRegistries == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // The file is opened only after a key was found, so a missing key leaves no file.
                // Append is false, so an older file of the same name is replaced, and Common.SJIS
                // sets the encoding.
                using (StreamWriter writer = new StreamWriter(outputPath, false, Common.SJIS))
                {
                    // Registry.LocalMachine prints as its key name, so the header reads like
                    // [HKEY_LOCAL_MACHINE\SOFTWARE\...], the same bracket form ExportPrograms
                    // uses.
                    writer.WriteLine("[{0}\\{1}]", Registry.LocalMachine, regDocabPath);
                    // Values arrive in name order from the SortedList. Each is written and, in the
                    // same pass, checked against the proxy value names.
                    foreach (RegistryEntry entry in hklmRegistries.Values)
                    {
                        // The proxy password is masked in the file as it is in the log.
                        writer.WriteLine("ProxyAuthenticationPassword".Equals(entry.Name) ? string.Format("{0} ({1}) = {2}", entry.Name, entry.Kind, "********") : entry.ToString());

                        if (isClient)
                        {
                            // A DWORD comes back as int, so "as int?" holds a value; any other
                            // kind gives null, the field stays null and nothing is logged.
                            // Example: a DWORD of 1 is stored as the string "1".
                            if ("ProxyUserMode".Equals(entry.Name) && Common.ProxyUserMode == null)
                            {
                                int? val = entry.Value as int?;
                                if (val.HasValue)
                                {
                                    Common.ProxyUserMode = val.ToString();
                                    Common.WriteLog("プロキシ設定検出: {0}", entry.Value);
                                }
                            }
                            // For a value that is not a string kind, "as string" yields null but
                            // the log line is still written; the field is then still null, so a
                            // later call may fill it.
                            if ("ProxyAddress".Equals(entry.Name) && Common.ProxyAddress == null)
                            {
                                Common.ProxyAddress = entry.Value as string;
                                Common.WriteLog("プロキシアドレス設定検出: {0}", entry.Value);
                            }
                            // The port is read as a string, not an int, so a DWORD port leaves the
                            // field null.
                            if ("ProxyPort".Equals(entry.Name) && Common.ProxyPort == null)
                            {
                                Common.ProxyPort = entry.Value as string;
                                Common.WriteLog("プロキシポート番号設定検出: {0}", entry.Value);
                            }
                            if ("ProxyAuthenticationRequired".Equals(entry.Name) && Common.DocabProxyAuthenticationRequired == null)
                            {
                                int? val = entry.Value as int?;
                                if (val.HasValue)
                                {
                                    Common.DocabProxyAuthenticationRequired = val.ToString();
                                    Common.WriteLog("プロキシ認証設定検出: {0}", entry.Value);
                                }
                            }
                            if ("ProxyAuthenticationAccount".Equals(entry.Name) && Common.DocabProxyAuthenticationAccount == null)
                            {
                                Common.DocabProxyAuthenticationAccount = entry.Value as string;
                                Common.WriteLog("プロキシ認証アカウント設定検出: {0}", entry.Value);
                            }
                            // The real value is stored in Common; only asterisks go to the log, in
                            // the same way the file line above is masked.
                            if ("ProxyAuthenticationPassword".Equals(entry.Name) && Common.DocabProxyAuthenticationPassword == null)
                            {
                                Common.DocabProxyAuthenticationPassword = entry.Value as string;
                                Common.WriteLog("プロキシ認証パスワード設定検出: {0}", "********");
                            }
                        }
                        else
                        {
                            // The same checks as the client branch, but into the Server fields, so
                            // client and server proxy settings never overwrite each other.
                            if ("ProxyUserMode".Equals(entry.Name) && Common.ServerProxyUserMode == null)
                            {
                                int? val = entry.Value as int?;
                                if (val.HasValue)
                                {
                                    Common.ServerProxyUserMode = val.ToString();
                                    Common.WriteLog("プロキシ設定検出: {0}", entry.Value);
                                }
                            }
                            if ("ProxyAddress".Equals(entry.Name) && Common.ServerProxyAddress == null)
                            {
                                Common.ServerProxyAddress = entry.Value as string;
                                Common.WriteLog("プロキシアドレス設定検出: {0}", entry.Value);
                            }
                            if ("ProxyPort".Equals(entry.Name) && Common.ServerProxyPort == null)
                            {
                                Common.ServerProxyPort = entry.Value as string;
                                Common.WriteLog("プロキシポート番号設定検出: {0}", entry.Value);
                            }
                            if ("ProxyAuthenticationRequired".Equals(entry.Name) && Common.ServerDocabProxyAuthenticationRequired == null)
                            {
                                int? val = entry.Value as int?;
                                if (val.HasValue)
                                {
                                    Common.ServerDocabProxyAuthenticationRequired = val.ToString();
                                    Common.WriteLog("プロキシ認証設定検出: {0}", entry.Value);
                                }
                            }
                            if ("ProxyAuthenticationAccount".Equals(entry.Name) && Common.ServerDocabProxyAuthenticationAccount == null)
                            {
                                Common.ServerDocabProxyAuthenticationAccount = entry.Value as string;
                                Common.WriteLog("プロキシ認証アカウント設定検出: {0}", entry.Value);
                            }
                            if ("ProxyAuthenticationPassword".Equals(entry.Name) && Common.ServerDocabProxyAuthenticationPassword == null)
                            {
                                Common.ServerDocabProxyAuthenticationPassword = entry.Value as string;
                                Common.WriteLog("プロキシ認証パスワード設定検出: {0}", "********");
                            }
                        }
                    }
                    // Subkeys come back as full paths (parent path, backslash, child name), so
                    // each can be passed straight to GetHKLMKey. A null here just skips the subkey
                    // section.
                    var subKeys = GetHKLMSubKeys(regDocabPath);
                    if (subKeys != null)
                    {
                        // サブキー
                        foreach (var subKeyName in subKeys)
                        {
                            // The match is on the lowercased full path. Because the backslash is
                            // part of the pattern, the child name must begin with "account", as in
                            // "...\\Accounts". Other subkeys are skipped.
                            if (subKeyName.ToLower().Contains("\\account"))
                            {
                                // Each matching subkey's values go between two dashed lines. They
                                // are written through RegistryEntry.ToString and are not checked
                                // against the proxy names.
                                var subKeyRegistries = GetHKLMKey(subKeyName);
                                if (subKeyRegistries != null)
                                {
                                    writer.WriteLine("----------------------------------------------------");
                                    foreach (RegistryEntry entry in subKeyRegistries.Values)
                                    {
                                        writer.WriteLine(entry);
                                    }
                                    writer.WriteLine("----------------------------------------------------");
                                }
                            }
                        }
                    }
                }
                // True means the main key was read and written. It does not depend on finding any
                // proxy value or any account subkey.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a failure to create the file, is logged and turned into
                // false. Lines already written stay in the file, because the using block disposes
                // the writer.
                Common.WriteLog(ex);
                return false;
            }
        }

        /// <summary>
        /// どこキャビ全体設定レジストリ値取得
        /// </summary>
        /// <returns>正常終了:true 異常終了:false</returns>
        public static bool GetDocabSettings(bool isClient)
        {
            // This uses the same key choice and the same server fallback as ExportDocabSettings,
            // but it makes no folder or file; it only fills the Common proxy fields.
            string regDocabPath = "";
            if (isClient)
            {
                // どこキャビ全体設定（クライアント）取得
                regDocabPath = Common.x64Arch ? "SOFTWARE\\Wow6432Node\\IXLARIO CORPORATION\\DocodemoCabinetClient" : "SOFTWARE\\IXLARIO CORPORATION\\DocodemoCabinetClient";
            }
            else
            {
                // どこキャビ全体設定（サーバー）取得
                regDocabPath = "SOFTWARE\\IXLARIO CORPORATION\\DocodemoCabinetServer";
            }

            try
            {
                // Missing and unreadable keys both give null here, exactly as in the export
                // method.
                var hklmRegistries = GetHKLMKey(regDocabPath);
                if (hklmRegistries == null)
                {
                    // The server key is retried under Wow6432Node only on a 64-bit machine; the
                    // client side returns false straight away.
                    if (!isClient && Common.x64Arch)
                    {
                        regDocabPath = "SOFTWARE\\Wow6432Node\\IXLARIO CORPORATION\\DocodemoCabinetServer";
                        hklmRegistries = GetHKLMKey(regDocabPath);
                        if (hklmRegistries == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // As in ExportDocabSettings, only values directly under the key are checked;
                // subkeys are not read.
                foreach (RegistryEntry entry in hklmRegistries.Values)
                {
                    if (isClient)
                    {
                        // Both methods share these fields and skip ones that are already set.
                        // Running this after ExportDocabSettings for the same side leaves earlier
                        // values in place and fills only fields that are still null.
                        if ("ProxyUserMode".Equals(entry.Name) && Common.ProxyUserMode == null)
                        {
                            int? val = entry.Value as int?;
                            if (val.HasValue)
                            {
                                Common.ProxyUserMode = val.ToString();
                                Common.WriteLog("プロキシ設定検出: {0}", entry.Value);
                            }
                        }
                        if ("ProxyAddress".Equals(entry.Name) && Common.ProxyAddress == null)
                        {
                            Common.ProxyAddress = entry.Value as string;
                            Common.WriteLog("プロキシアドレス設定検出: {0}", entry.Value);
                        }
                        if ("ProxyPort".Equals(entry.Name) && Common.ProxyPort == null)
                        {
                            Common.ProxyPort = entry.Value as string;
                            Common.WriteLog("プロキシポート番号設定検出: {0}", entry.Value);
                        }
                        if ("ProxyAuthenticationRequired".Equals(entry.Name) && Common.DocabProxyAuthenticationRequired == null)
                        {
                            int? val = entry.Value as int?;
                            if (val.HasValue)
                            {
                                Common.DocabProxyAuthenticationRequired = val.ToString();
                                Common.WriteLog("プロキシ認証設定検出: {0}", entry.Value);
                            }
                        }
                        if ("ProxyAuthenticationAccount".Equals(entry.Name) && Common.DocabProxyAuthenticationAccount == null)
                        {
                            Common.DocabProxyAuthenticationAccount = entry.Value as string;
                            Common.WriteLog("プロキシ認証アカウント設定検出: {0}", entry.Value);
                        }
                        if ("ProxyAuthenticationPassword".Equals(entry.Name) && Common.DocabProxyAuthenticationPassword == null)
                        {
                            Common.DocabProxyAuthenticationPassword = entry.Value as string;
                            Common.WriteLog("プロキシ認証パスワード設定検出: {0}", "********");
                        }
                    }
                    else
                    {
                        // The server branch fills the Server fields with the same type rules: int
                        // for the mode and auth flag, string for the rest.
                        if ("ProxyUserMode".Equals(entry.Name) && Common.ServerProxyUserMode == null)
                        {
                            int? val = entry.Value as int?;
                            if (val.HasValue)
                            {
                                Common.ServerProxyUserMode = val.ToString();
                                Common.WriteLog("プロキシ設定検出: {0}", entry.Value);
                            }
                        }
                        if ("ProxyAddress".Equals(entry.Name) && Common.ServerProxyAddress == null)
                        {
                            Common.ServerProxyAddress = entry.Value as string;
                            Common.WriteLog("プロキシアドレス設定検出: {0}", entry.Value);
                        }
                        if ("ProxyPort".Equals(entry.Name) && Common.ServerProxyPort == null)
                        {
                            Common.ServerProxyPort = entry.Value as string;
                            Common.WriteLog("プロキシポート番号設定検出: {0}", entry.Value);
                        }
                        if ("ProxyAuthenticationRequired".Equals(entry.Name) && Common.ServerDocabProxyAuthenticationRequired == null)
                        {
                            int? val = entry.Value as int?;
                            if (val.HasValue)
                            {
                                Common.ServerDocabProxyAuthenticationRequired = val.ToString();
                                Common.WriteLog("プロキシ認証設定検出: {0}", entry.Value);
                            }
                        }
                        if ("ProxyAuthenticationAccount".Equals(entry.Name) && Common.ServerDocabProxyAuthenticationAccount == null)
                        {
                            Common.ServerDocabProxyAuthenticationAccount = entry.Value as string;
                            Common.WriteLog("プロキシ認証アカウント設定検出: {0}", entry.Value);
                        }
                        if ("ProxyAuthenticationPassword".Equals(entry.Name) && Common.ServerDocabProxyAuthenticationPassword == null)
                        {
                            Common.ServerDocabProxyAuthenticationPassword = entry.Value as string;
                            Common.WriteLog("プロキシ認証パスワード設定検出: {0}", "********");
                        }
                    }

                }
                // Returns true once the key has opened, even if none of the proxy names was
                // present.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from reading entries are logged and reported as false; fields set
                // before the exception keep their values.
                Common.WriteLog(ex);
                return false;
            }
        }

        /// <summary>
        /// インストールされているプログラム出力
        /// </summary>
        /// <returns>正常終了:true 異常終了:false</returns>
        public static bool ExportPrograms()
        {
            // The folder is made first. If either uninstall list cannot be read, the method
            // returns false and writes no file.
            string outputFolderName = Common.MakeOutputFolder("インストールされているプログラム");
            if (outputFolderName == null) return false;

            try
            {
                // Each item is the full path of one subkey under the uninstall key, in the order
                // GetSubKeyNames returns, so the file is not sorted by program.
                List<string> subKeys=GetHKLMSubKeys("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                if (subKeys == null) return false;

                // プログラム情報取得
                if (Common.x64Arch)
                {
                    // On a 64-bit machine the Wow6432Node list is appended after the native one.
                    // If this second key is missing, the whole export fails.
                    List<string> subKeys2 = GetHKLMSubKeys("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                    if (subKeys2 == null) return false;
                    subKeys.AddRange(subKeys2);
                }

                // 情報をファイルに書き込む
                string outputPath = Path.Combine(outputFolderName, "InstalledProgram.txt");
                // The writer is opened only after both lists were read; append is false, so an
                // older file is replaced.
                using (StreamWriter writer = new StreamWriter(outputPath, false, Common.SJIS))
                {
                    foreach (var subKey in subKeys)
                    {
                        // Every subkey gets a header line and, below, a blank line, even when it
                        // has no values or could not be read.
                        writer.WriteLine("[{0}\\{1}]", Registry.LocalMachine, subKey);
                        // GetHKLMKey returns null, after logging it, when a subkey cannot be opened
                        // or read; that subkey then has only its header and the export goes on.
                        var subKeyEntries = GetHKLMKey(subKey);
                        if (subKeyEntries != null)
                            foreach (RegistryEntry entry in subKeyEntries.Values)
                                writer.WriteLine(entry);
                        writer.WriteLine();
                    }

                    // Internet Explorer
                    string iEKeyName = "SOFTWARE\\Microsoft\\Internet Explorer";
                    // The browser key is written after the uninstall entries. Its header follows
                    // the blank line left by the last entry. A missing key is logged inside GetKey
                    // and skipped without failing the export.
                    var iEKeys = GetHKLMKey(iEKeyName);
                    if (iEKeys != null)
                    {
                        writer.WriteLine("[{0}\\{1}]", Registry.LocalMachine, iEKeyName);
                        foreach (RegistryEntry entry in iEKeys.Values)
                        {
                            writer.WriteLine(entry);
                        }
                    }

                    // On a 64-bit machine the Wow6432Node copy of the browser key follows, with a
                    // blank line before its header.
                    if (Common.x64Arch)
                    {
                        iEKeyName = "SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer";
                        iEKeys = GetHKLMKey(iEKeyName);
                        if (iEKeys != null)
                        {
                            writer.WriteLine();
                            writer.WriteLine("[{0}\\{1}]", Registry.LocalMachine, iEKeyName);
                            foreach (RegistryEntry entry in iEKeys.Values)
                            {
                                writer.WriteLine(entry);
                            }
                        }
                    }
                }
                // True is returned even when neither browser key was found.
                return true;
            }
            catch (Exception ex)
            {
                Common.WriteLog(ex);
                return false;
            }
        }

        /// <summary>
        /// RegistryEntry holds one value read from an open key: its name, its kind and its data as
        /// GetValue returns it. Both are read in the constructor while the key is open, so the
        /// entries stay usable after GetKey disposes the key.
        /// </summary>
        private class RegistryEntry
        {
            public string Name { get; set; }
            public RegistryValueKind Kind { get; set; }
            public object Value { get; set; }

            /// <summary>
            /// GetValueKind throws when the name no longer exists. GetKey catches that and returns
            /// null for the whole key. GetValue without options expands environment references in
            /// ExpandString values, so the files show the expanded text.
            /// </summary>
            public RegistryEntry(RegistryKey key, string name)
            {
                Name = name;
                Kind = key.GetValueKind(name);
                Value = key.GetValue(name);
            }

            /// <summary>
            /// The result is always "Name (Kind) = " followed by the data. Only Binary and
            /// MultiString need their own formatting; every other kind uses the default string form
            /// of Value.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                switch (Kind)
                {
                    // Example: bytes 01 and AB give "Name (Binary) = 01,ab". The trailing comma is
                    // removed. For an empty array, the last character is the space after "=", so
                    // nothing is removed.
                    case RegistryValueKind.Binary:
                        sb.AppendFormat("{0} ({1}) = ", Name, Kind);
                        foreach (byte b in Value as byte[]) sb.AppendFormat("{0:x2},", b);
                        if (sb[sb.Length - 1] == ',') sb.Remove(sb.Length - 1, 1);
                        break;
                    // Each string is quoted, and any backslash or double quote inside it gets a
                    // backslash in front. Example: the strings a"b and c give Name (MultiString) =
                    // "a\"b","c".
                    case RegistryValueKind.MultiString:
                        sb.AppendFormat("{0} ({1}) = ", Name, Kind);
                        foreach (string s in Value as string[]) sb.AppendFormat("\"{0}\",", Regex.Replace(s, @"([\\""])", @"\$1"));
                        if (sb[sb.Length - 1] == ',') sb.Remove(sb.Length - 1, 1);
                        break;
                    // Example: a DWord of 5 gives "Name (DWord) = 5". String values are written
                    // without quotes or escaping.
                    default:
                        sb.AppendFormat("{0} ({1}) = {2}", Name, Kind, Value);
                        break;
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Both wrappers fix the root to HKEY_LOCAL_MACHINE, so every path passed in is relative to
        /// that hive.
        /// </summary>
        private static SortedList<string, RegistryEntry> GetHKLMKey(string regKey)
        {
            return GetKey(Registry.LocalMachine, regKey);
        }

        private static List<string> GetHKLMSubKeys(string regKey)
        {
            return GetSubKeys(Registry.LocalMachine, regKey);
        }

        /// <summary>
        /// キー情報取得
        /// </summary>
        /// <param name="root">ハイブキー</param>
        /// <param name="regKey">レジストリキー</param>
        /// <returns>key値一覧 nullなら取得失敗</returns>
        private static SortedList<string, RegistryEntry> GetKey(RegistryKey root, string regKey)
        {
            // A missing key and any exception both give null, each with its own log line, so
            // callers only need to check for null.
            try
            {
                // OpenSubKey without a writable flag opens the key read-only. The using block
                // closes it once every value has been copied into a RegistryEntry.
                using (RegistryKey key = root.OpenSubKey(regKey))
                {
                    if (key == null) // 見つからない
                    {
                        Common.WriteLog("レジストリキー'{0}\\{1}'が見つかりません", root.Name, regKey);
                        return null;
                    }

                    // The SortedList orders values by name with the default string comparer, not
                    // in registry order. A key with no values gives an empty list, not null.
                    var entries = new SortedList<string, RegistryEntry>();
                    foreach (string valueName in key.GetValueNames())
                        entries.Add(valueName, new RegistryEntry(key, valueName));

                    return entries;
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog(ex, "レジストリキー'{0}\\{1}'の読込に失敗しました", root.Name, regKey);
                return null;
            }
        }

        private static List<string> GetSubKeys(RegistryKey root, string regKey)
        {
            try
            {
                // Opened read-only and closed after the names are copied. Only direct children are
                // listed, not deeper levels.
                using (RegistryKey key = root.OpenSubKey(regKey))
                {
                    if (key == null) // 見つからない
                    {
                        Common.WriteLog("レジストリキー'{0}\\{1}'が見つかりません", root.Name, regKey);
                        return null;
                    }

                    // Each name is prefixed with regKey and a backslash. Example: regKey "A\\B"
                    // with a child "C" yields "A\\B\\C". A key with no subkeys gives an empty list
                    // rather than null.
                    var entries = new List<string>();
                    foreach (string subkeyName in key.GetSubKeyNames())
                        entries.Add(string.Format("{0}\\{1}", regKey, subkeyName));

                    return entries;
                }
            }
            catch (Exception ex)
            {
                // Errors such as denied access end here and give null, the same result as a
                // missing key.
                Common.WriteLog(ex, "レジストリキー'{0}\\{1}'の読込に失敗しました", root.Name, regKey);
                return null;
            }
        }
    }
}
