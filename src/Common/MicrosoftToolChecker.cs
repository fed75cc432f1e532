/*
 * Finds command lines for the installed SQL Server 2000, 2005 and 2008 client tools and caches
 * them. Each static property reads through the single private instance. On first use it calls
 * FindTool with its version's registry key and the tool's file path below Binn. The result, a
 * quoted command or an empty string, stays cached until Refresh clears every field, so the next
 * read searches the registry again.
 */
using System;
using System.IO;

using Microsoft.Win32;

namespace Quest.Toad.SqlServer.Common
{
    /// <summary>
    /// This class is used to detec paths to Microsoft Tools.
    /// </summary>
    public sealed class MicrosoftToolChecker
    {
        #region Paths in registry

        /// <summary>
        /// Keys under HKEY_LOCAL_MACHINE for the 80, 90 and 100 client tools; FindTool reads the
        /// SQLPath value from whichever one it is given.
        /// </summary>
        private const string REG_SQL8_KEY = @"SOFTWARE\Microsoft\Microsoft SQL Server\80\Tools\ClientSetup";
        private const string REG_SQL9_KEY = @"SOFTWARE\Microsoft\Microsoft SQL Server\90\Tools\ClientSetup";
        private const string REG_SQL10_KEY = @"SOFTWARE\Microsoft\Microsoft SQL Server\100\Tools\ClientSetup";
        private const string REG_PATH_VALUE = "SQLPath";
        /// <summary>
        /// Appended after the Binn folder, so the Management Studio lookups test
        /// SQLPath\Binn\VSShell\Common7\IDE\ followed by the exe name.
        /// </summary>
        private const string SHELL_DIR = @"VSShell\Common7\IDE\";

        private const string MS2008 = "Ssms.exe";
        private const string MS2005 = "SqlWb.exe";                      // Under shell\common7\ide
        private const string EM = "SQL Server Enterprise Manager.MSC";  // Under tools\binn
        private const string QA = "isqlw.exe";                          // Under tools\binn
        private const string PROFILER2005 = "Profiler90.exe";           // Under tools\binn
        private const string PROFILER = "profiler.exe";                 // Under tools\binn

        #endregion

        /// <summary>
        /// Sole instance; its fields are the cache shared by all the static properties.
        /// </summary>
        private static readonly MicrosoftToolChecker instance = new MicrosoftToolChecker();

        // paths to tools
        private string managementStudio2008Path;
        /// <summary>
        /// Each cached field is null until its property first runs and then holds FindTool's
        /// result. An empty string means the tool was looked for and not found, so a missing tool
        /// is not searched for again before Refresh.
        /// </summary>
        private string profiler2008Path;
        private string managementStudio2005Path;
        private string profiler2005Path;
        private string enterpriseManagerPath;
        private string queryAnalyzerPath;
        private string profiler8Path;

        private MicrosoftToolChecker()
        {
        }

        /// <summary>
        /// Gets path to SQL 2008 MS Management Studio.
        /// </summary>
        public static string ManagementStudio2008Path
        {
            get
            {
                // Null, not empty, marks a path that has not been searched yet; every other
                // property follows this pattern with its own field, key and file.
                if (instance.managementStudio2008Path == null)
                    instance.managementStudio2008Path = FindTool(REG_SQL10_KEY, SHELL_DIR + MS2008);
                return instance.managementStudio2008Path;
            }
        }

        /// <summary>
        /// Gets path to SQL 2008 Profiler.
        /// </summary>
        public static string Profiler2008Path
        {
            get
            {
                if (instance.profiler2008Path == null)
                    instance.profiler2008Path = FindTool(REG_SQL10_KEY, PROFILER);
                return instance.profiler2008Path;
            }
        }

        /// <summary>
        /// Gets path to SQL 2005 MS Management Studio.
        /// </summary>
        public static string ManagementStudio2005Path
        {
            get
            {
                if (instance.managementStudio2005Path == null)
                    instance.managementStudio2005Path = FindTool(REG_SQL9_KEY, SHELL_DIR + MS2005);
                return instance.managementStudio2005Path;
            }
        }

        /// <summary>
        /// Gets path to SQL 2005 Profiler.
        /// </summary>
        public static string Profiler2005Path
        {
            get
            {
                if (instance.profiler2005Path == null)
                    instance.profiler2005Path = FindTool(REG_SQL9_KEY, PROFILER2005);
                return instance.profiler2005Path;
            }
        }

        /// <summary>
        /// Gets path to SQL 2000 Enterprise Manger.
        /// </summary>
        public static string EnterpriseManagerPath
        {
            get
            {
                if (instance.enterpriseManagerPath == null)
                    instance.enterpriseManagerPath = FindTool(REG_SQL8_KEY, EM);
                return instance.enterpriseManagerPath;
            }
        }

        /// <summary>
        /// Gets path to SQL 2000 Query Analyzer.
        /// </summary>
        public static string QueryAnalyzerPath
        {
            get
            {
                if (instance.queryAnalyzerPath == null)
                    instance.queryAnalyzerPath = FindTool(REG_SQL8_KEY, QA);
                return instance.queryAnalyzerPath;
            }
        }

        /// <summary>
        /// Gets path to SQL 2000 Profiler.
        /// </summary>
        public static string Profiler2000Path
        {
            get
            {
                if (instance.profiler8Path == null)
                    instance.profiler8Path = FindTool(REG_SQL8_KEY, PROFILER);
                return instance.profiler8Path;
            }
        }

        /// <summary>
        /// Resets path to tools so it will be reloaded after.
        /// </summary>
        public static void Refresh()
        {
            // Only clears the cache; nothing is searched here, and each path is found again lazily
            // on its next read.
            instance.managementStudio2008Path = null;
            instance.profiler2008Path = null;
            instance.managementStudio2005Path = null;
            instance.profiler2005Path = null;
            instance.enterpriseManagerPath = null;
            instance.queryAnalyzerPath = null;
            instance.profiler8Path = null;
        }

        private static string FindTool(string regKey, string toolPath)
        {
            // A missing key means that version's client tools are not registered, and the lookup
            // falls through to the empty result.
            RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKey);
            if (subKey != null)
            {
                string path = (string)subKey.GetValue(REG_PATH_VALUE);
                subKey.Close();

                // An absent or empty SQLPath value also yields the empty result.
                if (path != null && path.Length > 0)
                {
                    // Every tool is looked for below Binn, so for the 2000 Query Analyzer with
                    // SQLPath X the file tested is X\Binn\isqlw.exe.
                    string filePath = path + @"\Binn\" + toolPath;
                    if (File.Exists(filePath))
                    {
                        // A snap-in file is wrapped as an argument to mmc.exe, giving mmc.exe
                        // "X\Binn\SQL Server Enterprise Manager.MSC"; the extension test ignores
                        // case.
                        if (Path.GetExtension(filePath).Equals(".msc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Add MMC to msc files
                            filePath = "mmc.exe \"" + filePath + "\"";
                        }
                        else
                        {
                            // Other tools are quoted so that a path with spaces stays one token
                            // when the result is used as a command line.
                            filePath = "\"" + filePath + "\"";
                        }
                        return filePath;
                    }
                }
            }

            // Empty rather than null, so the cache records that a lookup finished.
            return string.Empty;
        }
    }
}
