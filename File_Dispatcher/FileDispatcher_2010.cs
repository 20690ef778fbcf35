/*
 * Files one production-test log and every CSV result file from the working directory into a folder
 * tree, renaming them by settings read from FileDispatcher.ini. Main checks the arguments, builds
 * a timestamp, loads the settings into ReadINI, creates the target folders, then dispatches the
 * log and the CSV files, in that order. Folder creation and the path builders (AddDatePath,
 * AddPassFailPath, AddLogCSVPath, AddBarcodePath) apply the same flag tests, so each copy lands in
 * a folder made earlier in the run. Sources are deleted after copying; the log is recreated empty.
 */
namespace File_Dispatcher
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds every setting as a raw string, loaded once in the constructor; flags are compared to
    /// the exact strings "T" or "F" elsewhere, so any other value (including an empty one from a
    /// missing key) passes neither test; only the log's plain naming takes any header flag but "T".
    /// </summary>
    class ReadINI
    {
        /// <summary>
        /// Root folder for dispatched logs and CSVs when UseCustomizedPath is "T";
        /// getLogCSVFilePath swaps it for the working directory if it does not exist.
        /// </summary>
        private string LogCSVFilePath;
        /// <summary>
        /// Folder that receives an extra renamed copy of the log; reset to "" by its getter when
        /// the folder is missing.
        /// </summary>
        private string AnotherLogFilePath;
        /// <summary>
        /// Folder for the status file that holds only PASS or FAIL; when it is missing the working
        /// directory is used instead.
        /// </summary>
        private string SimpleContentLogFilePath;

        /// <summary>
        /// Only "T" selects LogCSVFilePath as the root; any other value roots everything at the
        /// working directory.
        /// </summary>
        private string UseCustomizedPath;                   //T or F means whether using setting of ini file or not
        /// <summary>
        /// Must be "T" for HandleAnotherLogFileProcess to copy anything.
        /// </summary>
        private string UseAnotherLogFilePath;
        /// <summary>
        /// Must be "T" for the PASS/FAIL status file to be written.
        /// </summary>
        private string UseSimpleContentLogFile;

        /// <summary>
        /// Controls both the timestamp in log names and whether the date folder is added; when not
        /// "T" the CSV name is trimmed by 16 characters.
        /// </summary>
        private string UseDateAndTimeInformation;           //T or F means whether using Date&Time or not

        /// <summary>
        /// A date folder is only added when this and UseDateAndTimeInformation are both "T".
        /// </summary>
        private string CreateDateFolder;                    //Create date folder or not

        /// <summary>
        /// Checked first; the barcode-first naming of AddPassFailAfterBarcode only applies when
        /// this is exactly "F".
        /// </summary>
        private string AddPassFailHeader;                   //When Create Log / CSV will add PASS / FAIL header (Command Area)
        private string AddPassFailAfterBarcode;             //When Create Log / CSV will add PASS / FAIL header (Barcode Area)
        
        /// <summary>
        /// When "T", PASS and FAIL are both created, whatever the current result.
        /// </summary>
        private string CreatePassFailFolder;                //Whether need to create PASS FAIL 2 foler.
        private string CreateLogCSVFolderInPassFailFolder;  //Whether need to create new Log & CSV sub folder under PASS FAIL folder.
        /// <summary>
        /// Only takes effect when CreatePassFailFolder is "T" and
        /// CreateLogCSVFolderInPassFailFolder is exactly "F"; the two subfolder layouts exclude
        /// each other.
        /// </summary>
        private string CreateBarcodeFolderInPassFailFolder; //Whether need to create Barcode folder under Log and CSV folder.

        /// <summary>
        /// An empty value is replaced by "PASS" in getPassTitle, so callers never see an empty
        /// title.
        /// </summary>
        private string PassTitle;                           //The title of Log & CSV file name in PASS
        private string FailTitle;                           //The title of Log & CSV file name in FAIL
        /// <summary>
        /// Name of the status file; falls back to the log's own name when empty, which makes the
        /// status file overwrite the recreated log in place.
        /// </summary>
        private string SimpleContentLogFileName;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString,
                                                            string lpFileName);

        /// <summary>
        /// Copies the value of a key into the buffer; when the key or section is absent the empty
        /// default is copied, so absent keys become "".
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
                                                        System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Reads the INI from the current working directory, not the executable's folder; with no
        /// INI file, built-in defaults keep the dispatch inside the working directory with
        /// timestamps on.
        /// </summary>
        public ReadINI()
        {
            // One 1024-character buffer is reused; each read replaces its content, so each field
            // gets only its own key's value, and longer values are cut to fit.
            StringBuilder strTemp = new StringBuilder(1024);
            string strCurrentDir = Directory.GetCurrentDirectory();
            strCurrentDir = strCurrentDir + "\\FileDispatcher.ini";

            // Without an INI file no folders are created and names get the timestamp but no
            // PASS/FAIL tag.
            if (File.Exists(strCurrentDir) == false)
            {
                LogCSVFilePath = Directory.GetCurrentDirectory();
                AnotherLogFilePath = "";
                SimpleContentLogFilePath = "";
                UseCustomizedPath = "F";
                UseAnotherLogFilePath = "F";
                UseSimpleContentLogFile = "F";
                AddPassFailHeader = "F";
                AddPassFailAfterBarcode = "F";
                UseDateAndTimeInformation = "T";
                CreateDateFolder = "F";
                CreatePassFailFolder = "F";
                CreateLogCSVFolderInPassFailFolder = "F";
                CreateBarcodeFolderInPassFailFolder = "F";
                PassTitle = "PASS";
                FailTitle = "FAIL";
                SimpleContentLogFileName = "ptool_testlog.txt";
            }
            else
            {
                //Command Area
                GetPrivateProfileString("Path", "LogCSVFilePath", "", strTemp, 1024, strCurrentDir);
                LogCSVFilePath = strTemp.ToString();
                GetPrivateProfileString("Path", "AnotherLogFilePath", "", strTemp, 1024, strCurrentDir);
                AnotherLogFilePath = strTemp.ToString();
                GetPrivateProfileString("Path", "SimpleContentLogFilePath", "", strTemp, 1024, strCurrentDir);
                SimpleContentLogFilePath = strTemp.ToString();

                GetPrivateProfileString("Parameter", "UseCustomizedPath", "", strTemp, 1024, strCurrentDir);
                UseCustomizedPath = strTemp.ToString();
                GetPrivateProfileString("Parameter", "UseAnotherLogFilePath", "", strTemp, 1024, strCurrentDir);
                UseAnotherLogFilePath = strTemp.ToString();
                GetPrivateProfileString("Parameter", "UseSimpleContentLogFile", "", strTemp, 1024, strCurrentDir);
                UseSimpleContentLogFile = strTemp.ToString();
                GetPrivateProfileString("Parameter", "AddPassFailHeader", "", strTemp, 1024, strCurrentDir);
                AddPassFailHeader = strTemp.ToString();
                GetPrivateProfileString("Parameter", "AddPassFailAfterBarcode", "", strTemp, 1024, strCurrentDir);
                AddPassFailAfterBarcode = strTemp.ToString();

                GetPrivateProfileString("Parameter", "UseDateAndTimeInformation", "", strTemp, 1024, strCurrentDir);
                UseDateAndTimeInformation = strTemp.ToString();

                GetPrivateProfileString("Parameter", "CreateDateFolder", "", strTemp, 1024, strCurrentDir);
                CreateDateFolder = strTemp.ToString();

                GetPrivateProfileString("Parameter", "CreatePassFailFolder", "", strTemp, 1024, strCurrentDir);
                CreatePassFailFolder = strTemp.ToString();
                GetPrivateProfileString("Parameter", "CreateLogCSVFolderInPassFailFolder", "", strTemp, 1024, strCurrentDir);
                CreateLogCSVFolderInPassFailFolder = strTemp.ToString();
                GetPrivateProfileString("Parameter", "CreateBarcodeFolderInPassFailFolder", "", strTemp, 1024, strCurrentDir);
                CreateBarcodeFolderInPassFailFolder = strTemp.ToString();

                // Empty titles and file name are left as read here and replaced by defaults later
                // in their getters.
                GetPrivateProfileString("FileName", "PassTitle", "", strTemp, 1024, strCurrentDir);
                PassTitle = strTemp.ToString();
                GetPrivateProfileString("FileName", "FailTitle", "", strTemp, 1024, strCurrentDir);
                FailTitle = strTemp.ToString();
                GetPrivateProfileString("FileName", "SimpleContentLogFileName", "", strTemp, 1024, strCurrentDir);
                SimpleContentLogFileName = strTemp.ToString();
            }
        }
        /// <summary>
        /// Checks existence on each call and overwrites the field with the working directory when
        /// the folder is missing, so later calls return the fallback too.
        /// Hands back the full path, so a relative folder is taken from the working directory.
        /// </summary>
        public string getLogCSVFilePath()
        {
            if (Directory.Exists(LogCSVFilePath) == false)
            {
                LogCSVFilePath = Directory.GetCurrentDirectory();
            }
            LogCSVFilePath = Path.GetFullPath(LogCSVFilePath);

            return LogCSVFilePath;
        }
        /// <summary>
        /// Returns "" when the folder is missing; callers then fail their own Directory.Exists
        /// check and skip the copy.
        /// </summary>
        public string getAnotherLogFilePath()
        {
            if (Directory.Exists(AnotherLogFilePath) == false)
            {
                AnotherLogFilePath = "";
            }

            return AnotherLogFilePath;
        }
        /// <summary>
        /// Same fallback as the other path getters; an empty result sends
        /// HandleSimpleContentLogFileProcess to the working directory.
        /// </summary>
        public string getSimpleContentLogFilePath()
        {
            if (Directory.Exists(SimpleContentLogFilePath) == false)
            {
                SimpleContentLogFilePath = "";
            }

            return SimpleContentLogFilePath;
        }
        /// <summary>
        /// The flag getters return the raw string; no default or validation is applied.
        /// </summary>
        public string getUseCustomizedPath()
        {
            return UseCustomizedPath;
        }
        public string getUseAnotherLogFilePath()
        {
            return UseAnotherLogFilePath;
        }
        public string getUseSimpleContentLogFile()
        {
            return UseSimpleContentLogFile;
        }
        public string getAddPassFailHeader()
        {
            return AddPassFailHeader;
        }
        public string getAddPassFailAfterBarcode()
        {
            return AddPassFailAfterBarcode;
        }
        public string getUseDateAndTimeInformation()
        {
            return UseDateAndTimeInformation;
        }
        //Create information
        public string getCreateDateFolder()
        {
            return CreateDateFolder;
        }
        public string getCreatePassFailFolder()
        {
            return CreatePassFailFolder;
        }
        public string getCreateLogCSVFolderInPassFailFolder()
        {
            return CreateLogCSVFolderInPassFailFolder;
        }
        public string getCreateBarcodeFolderInPassFailFolder()
        {
            return CreateBarcodeFolderInPassFailFolder;
        }
        //Pass Fail Tile
        public string getPassTitle()
        {
            // Stores the default back into the field, so the first call fixes the value for the
            // rest of the run.
            if (PassTitle == "")
            {
                PassTitle = "PASS";
            }

            return PassTitle;
        }
        public string getFailTitle()
        {
            if (FailTitle == "")
            {
                FailTitle = "FAIL";
            }

            return FailTitle;
        }
        //Simple Content Log File Name
        public string getSimpleContentLogFileName()
        {
            // This default equals the log's own name, so with the status folder also defaulted the
            // status is written into the recreated log itself.
            if (SimpleContentLogFileName == "")
            {
                SimpleContentLogFileName = "ptool_testlog.txt";
            }

            return SimpleContentLogFileName;
        }

    }

    /// <summary>
    /// Timestamp split into text pieces; every piece but the year is two digits, either zero-padded
    /// from the clock or cut from the third argument as given.
    /// </summary>
    struct DateAndTimeStruct
    {
        public string strYear;
        public string strMonth;
        public string strDay;
        public string strHour;
        public string strMinute;
        public string strSecond;
    }

    /// <summary>
    /// Entry point and all dispatch steps; every step reads the working directory, so the tool must
    /// be started from the folder holding the test output.
    /// </summary>
    class Program
    {
        const string ApplicationTitle = "FileDispatcher";
        const string ApplicationVersion = "V0.9.1.3";

        /// <summary>
        /// Arguments: args[0] must be "JalriTec", args[1] "PASS" or "FAIL", args[2] an optional
        /// timestamp and args[3] an optional barcode; a barcode needs a timestamp argument before
        /// it.
        /// </summary>
        static void Main(string[] args)
        {
            Console.Title = ApplicationTitle + " " + ApplicationVersion;

            // With no arguments only the title and version are printed and nothing is moved.
            if (args.Length == 0)
            {
                Console.WriteLine(ApplicationTitle + " " + ApplicationVersion);
                System.Environment.Exit(0);
            }
            else
            {
                // The match is case-sensitive; "pass" or any other first argument exits quietly
                // with code 0.
                if (args.Length > 1 && args[0] == "JalriTec" && (args[1] == "PASS" || args[1] == "FAIL"))
                {
                    // The clock is read once so every name and folder in this run shares the same
                    // timestamp.
                    DateTime dt = System.DateTime.Now;
                    DateAndTimeStruct sdt = new DateAndTimeStruct();
                    HandleDateAndTime(dt, ref sdt, args);

                    ReadINI TempIniFile = new ReadINI();

                    //For each file dispatch, need to depend on ini file to choice whether create directory or not
                    CreateNeededFolder(sdt, TempIniFile, args);
                    HandleTXTFile(sdt, TempIniFile, args);
                    // CSVs are handled after the log, but neither step depends on the other's
                    // output.
                    HandleCSVFile(sdt, TempIniFile, args);
                    Console.WriteLine("Program Finished.");
                    System.Environment.Exit(0);
                }
                else
                {
                    // Bad arguments exit with code 0, the same code as a successful run.
                    System.Environment.Exit(0);
                }
            }
        }
        /// <summary>
        /// Fills the timestamp from the clock when fewer than three arguments are given, otherwise
        /// from args[2]; always returns 0.
        /// </summary>
        public static int HandleDateAndTime(DateTime dt, ref DateAndTimeStruct strDt, string[] args)
        {
            // Three or more arguments means args[2] is taken as the timestamp, even if it is
            // malformed.
            if (args.Length < 3)
            {
                //Year
                strDt.strYear = dt.Year.ToString();

                //Month
                if (dt.Month < 10)
                {
                    strDt.strMonth = "0" + dt.Month;
                }
                else
                {
                    strDt.strMonth = dt.Month.ToString();
                }

                //Day
                if (dt.Day < 10)
                {
                    strDt.strDay = "0" + dt.Day;
                }
                else
                {
                    strDt.strDay = dt.Day.ToString();
                }

                //Hour
                if (dt.Hour < 10)
                {
                    strDt.strHour = "0" + dt.Hour;
                }
                else
                {
                    strDt.strHour = dt.Hour.ToString();
                }

                //Minute
                if (dt.Minute < 10)
                {
                    strDt.strMinute = "0" + dt.Minute;
                }
                else
                {
                    strDt.strMinute = dt.Minute.ToString();
                }

                //Second
                if (dt.Second < 10)
                {
                    strDt.strSecond = "0" + dt.Second;
                }
                else
                {
                    strDt.strSecond = dt.Second.ToString();
                }
            }
            else
            {
                // Expected layout is YYYYMMDD?hhmmss: characters 0-7 are the date, character 8 is
                // skipped, 9-14 are the time; shorter strings throw ArgumentOutOfRangeException
                // and digits are not checked.
                strDt.strYear = args[2].Substring(0, 4);    //Year
                strDt.strMonth = args[2].Substring(4, 2);   //Month
                strDt.strDay = args[2].Substring(6, 2);     //Day

                strDt.strHour = args[2].Substring(9, 2);    //Hour
                strDt.strMinute = args[2].Substring(11, 2); //Minute
                strDt.strSecond = args[2].Substring(13, 2); //Second
            }

            return 0;
        }

        /// <summary>
        /// Only a file named exactly "ptool_testlog.txt" (case-sensitive) in the working directory
        /// is handled; other .txt files are left alone.
        /// </summary>
        public static int HandleTXTFile(DateAndTimeStruct dt, ReadINI iniFile, string[] args)
        {
            DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory());

            foreach (FileInfo fi in dir.GetFiles("*.txt"))
            {
                if (fi.Name == "ptool_testlog.txt")
                {
                    // The extra copy must run before DeleteTXTFile, while the file still has the
                    // test log.
                    HandleAnotherLogFileProcess(fi, dt, iniFile, "LOG", args);
                    // After this the FileInfo points at a fresh empty file of the same name, so
                    // the status step below copies an empty file and then writes PASS or FAIL into
                    // it; a log that is its own target is kept as it is.
                    if (HandleMainStoreFileProcess(fi, dt, iniFile, "LOG", args) == 0)
                        DeleteTXTFile(fi);
                    HandleSimpleContentLogFileProcess(fi, dt, iniFile, "LOG", args);
                }
            }

            return 0;
        }
        /// <summary>
        /// Builds the target folder from the root by appending date, PASS/FAIL, Log/CSV and barcode
        /// parts in that order, then copies the renamed file there; returns 0 when a copy was made,
        /// 1 when the file is its own target.
        /// </summary>
        public static int HandleMainStoreFileProcess(FileInfo fi, DateAndTimeStruct dt, ReadINI iniFile, string p_Type, string[] args)
        {
            string strPath = "";
            string strBarcodePath = "";

            // getLogCSVFilePath already falls back to the working directory when the folder is
            // missing.
            if (iniFile.getUseCustomizedPath() == "T")
            {
                strPath = iniFile.getLogCSVFilePath();
            }
            else
            {
                strPath = Directory.GetCurrentDirectory();
            }

            // Example: with date, PASS/FAIL and Log/CSV folders on, a passing log goes to
            // <root>\YYYY-MM-DD\PASS\Log; with Log/CSV off and barcode folders on it goes to
            // <root>\YYYY-MM-DD\PASS\<barcode>.
            strPath = AddDatePath(dt, iniFile, strPath);
            strPath = AddPassFailPath(iniFile, strPath, args);
            strPath = AddLogCSVPath(iniFile, p_Type, strPath, args);

            strBarcodePath = AddBarcodePath(iniFile, p_Type, strPath, args);

            //Add (1) File (2) DateTime information in file's name (3) Move file to right position
            return ModifyFileAndMoveFileToRightPosition(fi, iniFile, dt, p_Type, strBarcodePath, args) ? 0 : 1;
        }
        /// <summary>
        /// Copies the log under a barcode-based name into the extra log folder; it needs the flag
        /// "T", an existing folder and a barcode argument, otherwise nothing is copied.
        /// </summary>
        public static int HandleAnotherLogFileProcess(FileInfo fi, DateAndTimeStruct dt, ReadINI iniFile, string p_Type, string[] args)
        {
            string strPath = "";
            string strFileName = "";

            if (iniFile.getUseAnotherLogFilePath() == "T")
            {
                if (Directory.Exists(iniFile.getAnotherLogFilePath()) == true)
                {
                    strPath = iniFile.getAnotherLogFilePath();

                    // args[3] is the barcode; with fewer than four arguments no copy is made.
                    if (args.Length >= 4)
                    {
                        if ((args[1] == "PASS") && (iniFile.getPassTitle() != ""))
                        {
                            if (iniFile.getUseDateAndTimeInformation() == "T")
                            {
                                // Example: barcode B, timestamp YYYYMMDD hhmmss, default title
                                // gives B_YYYYMMDDhhmmss_PASS.txt; without date info it is
                                // B_PASS.txt.
                                strFileName = args[3] + "_" + dt.strYear + dt.strMonth + dt.strDay + dt.strHour + dt.strMinute + dt.strSecond + "_" + iniFile.getPassTitle() + ".txt";
                            }
                            else
                            {
                                strFileName = args[3] + "_" + iniFile.getPassTitle() + ".txt";
                            }
                        }
                        else
                        {
                            if ((args[1] == "FAIL") && (iniFile.getFailTitle() != ""))
                            {
                                if (iniFile.getUseDateAndTimeInformation() == "T")
                                {
                                    strFileName = args[3] + "_" + dt.strYear + dt.strMonth + dt.strDay + dt.strHour + dt.strMinute + dt.strSecond + "_" + iniFile.getFailTitle() + ".txt";
                                }
                                else
                                {
                                    strFileName = args[3] + "_" + iniFile.getFailTitle() + ".txt";
                                }
                            }
                        }

                        // Overwrites a file of the same name, so two runs in the same second, or
                        // any rerun without date info, replace the earlier copy.
                        fi.CopyTo(strPath + "\\" + strFileName, true);
                    }
                }
            }

            return 0;
        }
        /// <summary>
        /// Writes a file holding only PASS or FAIL; the folder is SimpleContentLogFilePath if it
        /// exists, else the working directory.
        /// </summary>
        public static int HandleSimpleContentLogFileProcess(FileInfo fi, DateAndTimeStruct dt, ReadINI iniFile, string p_Type, string[] args)
        {
            if (iniFile.getUseSimpleContentLogFile() == "T")
            {
                string strPath = "";
                if (Directory.Exists(iniFile.getSimpleContentLogFilePath()) == true)
                {
                    strPath = iniFile.getSimpleContentLogFilePath();

                    string strFilePath;
                    string strUse;

                    // Full path of the source, compared below as an exact string to decide whether
                    // the target is the source file itself.
                    strUse = fi.Directory + "\\" + fi.Name;

                    if (iniFile.getSimpleContentLogFileName() != "")
                    {
                        strFilePath = strPath + "\\" + iniFile.getSimpleContentLogFileName();
                    }
                    else
                    {
                        strFilePath = strPath + "\\" + "ptool_testlog.txt";
                    }


                    // A different target is first created by copying the (now empty) log, then
                    // overwritten with the result text.
                    if (strFilePath != strUse)
                    {
                        fi.CopyTo(strFilePath, true);

                        // Opening for write only checks that the new file can be written; nothing
                        // is written through this stream.
                        FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Write);
                        fs.Flush();
                        fs.Close();

                        // StreamWriter on a path truncates the file, so it ends up holding only
                        // "PASS" or "FAIL".
                        using (StreamWriter sw = new StreamWriter(strFilePath))
                        {
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                    else
                    {
                        // Same path as the source: OpenWrite does not truncate, but the file was
                        // just recreated empty, so it ends up holding only the result text; a log
                        // kept as its own target gets the result written over its start.
                        using (StreamWriter sw = new StreamWriter(fi.OpenWrite()))
                        {
                            sw.Flush();
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                }
                else
                {
                    // Missing or empty status folder: the same steps run against the working
                    // directory.
                    strPath = Directory.GetCurrentDirectory();
                    string strFilePath;
                    string strUse;

                    strUse = fi.Directory + "\\" + fi.Name;

                    if (iniFile.getSimpleContentLogFileName() != "")
                    {
                        strFilePath = strPath + "\\" + iniFile.getSimpleContentLogFileName();
                    }
                    else
                    {
                        strFilePath = strPath + "\\" + "ptool_testlog.txt";
                    }

                    if (strFilePath != strUse)
                    {
                        fi.CopyTo(strFilePath, true);

                        FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Write);
                        fs.Flush();
                        fs.Close();

                        using (StreamWriter sw = new StreamWriter(strFilePath))
                        {
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(fi.OpenWrite()))
                        {
                            sw.Flush();
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                }
            }

            return 0;
        }
        /// <summary>
        /// Deletes the log and leaves an empty file of the same name behind; always returns 0.
        /// </summary>
        public static int DeleteTXTFile(FileInfo fi)
        {
            string strFileName;

            strFileName = fi.Name;

            fi.Delete();

            //Create TXT file directly
            FileInfo fi1;
            FileStream fs;

            // The bare name resolves against the working directory, the folder the log was found
            // in.
            fi1 = new FileInfo(strFileName);
            fs = fi1.Create();
            fs.Close();
            return 0;
        }
        /// <summary>
        /// Every .csv file in the working directory is dispatched with type "CSV" and then deleted.
        /// </summary>
        public static int HandleCSVFile(DateAndTimeStruct dt, ReadINI iniFile, string[] args)
        {
            DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory());

            foreach (FileInfo fi in dir.GetFiles("*.csv"))
            {
                // Only a CSV that was copied away is deleted.
                if (HandleMainStoreFileProcess(fi, dt, iniFile, "CSV", args) == 0)
                    DeleteCSVFile(fi);
            }

            return 0;
        }
        public static int DeleteCSVFile(FileInfo fi)
        {
            fi.Delete();
            return 0;
        }

        /// <summary>
        /// Appends "\YYYY-MM-DD" only when both date flags are "T"; otherwise returns the path
        /// unchanged.
        /// </summary>
        public static string AddDatePath(DateAndTimeStruct dt, ReadINI iniFile, string p_Path)
        {
            string strPath;

            strPath = p_Path;

            if (iniFile.getCreateDateFolder() == "T")
            {
                if (iniFile.getUseDateAndTimeInformation() == "T")
                {
                    strPath = strPath + "\\" + dt.strYear + "-" + dt.strMonth + "-" + dt.strDay;
                }
            }

            return strPath;
        }
        /// <summary>
        /// Appends "\PASS" or "\FAIL" from args[1] when CreatePassFailFolder is "T"; Main ensures
        /// args[1] exists and is one of the two.
        /// </summary>
        public static string AddPassFailPath(ReadINI iniFile, string p_Path, string[] args)
        {
            string strPath;

            strPath = p_Path;

            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if ((args.Length > 0) && (args[1] == "PASS"))
                {
                    strPath += "\\" + "PASS";
                }
                else if ((args.Length > 0) && (args[1] == "FAIL"))
                {
                    strPath += "\\" + "FAIL";
                }
            }

            return strPath;
        }
        /// <summary>
        /// Appends "\Log" or "\CSV" from the type, only when both PASS/FAIL and Log/CSV folder
        /// flags are "T"; other types add nothing.
        /// </summary>
        public static string AddLogCSVPath(ReadINI iniFile, string p_Type, string p_Path, string[] args)
        {
            string strPath;

            strPath = p_Path;

            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if (iniFile.getCreateLogCSVFolderInPassFailFolder() == "T")
                {
                    if (p_Type.ToUpper() == "LOG")
                    {
                        strPath += "\\" + "Log";
                    }
                    else
                    {
                        if (p_Type.ToUpper() == "CSV")
                        {
                            strPath += "\\" + "CSV";
                        }
                    }
                }
            }

            return strPath;
        }
        /// <summary>
        /// Appends "\&lt;barcode&gt;" only with PASS/FAIL folders on, Log/CSV folders exactly "F",
        /// barcode folders "T" and a barcode argument, the same test used when the folder is
        /// created.
        /// </summary>
        public static string AddBarcodePath(ReadINI iniFile, string p_Type, string p_Path, string[] args)
        {
            string strPath;

            strPath = p_Path;

            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if (iniFile.getCreateLogCSVFolderInPassFailFolder() == "F")
                {
                    if (iniFile.getCreateBarcodeFolderInPassFailFolder() == "T")
                    {
                        if (args.Length >= 4)
                        {
                            strPath += "\\" + args[3];
                        }
                    }
                }
            }

            return strPath;
        }


        /// <summary>
        /// Builds the target name and copies the file to p_Path, overwriting any file with that
        /// name; returns false when no copy was made because the file is its own target. The source
        /// is deleted by the caller.
        /// </summary>
        public static bool ModifyFileAndMoveFileToRightPosition(FileInfo fi, ReadINI iniFile, DateAndTimeStruct dt, string p_Type, string p_Path, string[] args)
        {
            string strFileName;

            if (p_Type == "LOG")
            {
                // First naming mode: result first, then barcode, stem and timestamp.
                if ((iniFile.getAddPassFailHeader() == "T") && (args.Length > 0))
                {
                    if ((args[1] == "PASS") || (args[1] == "FAIL"))
                    {
                        strFileName = fi.Name;
                        // Stem without the last extension: "ptool_testlog.txt" gives
                        // "ptool_testlog".
                        String subString = fi.Name.Substring(0, fi.Name.LastIndexOf("."));

                        if (args.Length >= 4)
                        {
                            if (iniFile.getUseDateAndTimeInformation() == "T")
                            {
                                // Example: PASS, barcode B gives
                                // PASS_B_ptool_testlog_YYYYMMDD_hhmmss.txt.
                                strFileName = args[1] + "_" + args[3] + "_" + subString + "_" + dt.strYear + dt.strMonth + dt.strDay + "_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                            }
                            else
                            {
                                strFileName = args[1] + "_" + args[3] + "_" + subString + ".txt";
                            }
                        }
                        else
                        {
                            if (iniFile.getUseDateAndTimeInformation() == "T")
                            {
                                strFileName = args[1] + "_" + subString + "_" + dt.strYear + dt.strMonth + dt.strDay + "_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                            }
                            else
                            {
                                strFileName = args[1] + "_" + subString + ".txt";
                            }
                        }

                        if (args[1] == "PASS")
                        {
                            fi.CopyTo(p_Path + "\\" + strFileName, true);
                        }
                        else if (args[1] == "FAIL")
                        {
                            fi.CopyTo(p_Path + "\\" + strFileName, true);
                        }
                        // Returning here keeps the later branches from making a second copy.
                        return true;
                    }
                }

                // Second mode: barcode first, then result; only reached when the header flag is
                // exactly "F".
                if ((iniFile.getAddPassFailHeader() == "F") && (iniFile.getAddPassFailAfterBarcode() == "T") && (args.Length > 0))
                {
                    if ((args[1] == "PASS") || (args[1] == "FAIL"))
                    {
                        strFileName = fi.Name;
                        String subString = fi.Name.Substring(0, fi.Name.LastIndexOf("."));

                        if (args.Length >= 4)
                        {
                            if (iniFile.getUseDateAndTimeInformation() == "T")
                            {
                                // Example: B_FAIL_ptool_testlog_YYYYMMDD_hhmmss.txt.
                                strFileName = args[3] + "_" + args[1] + "_" + subString + "_" + dt.strYear + dt.strMonth + dt.strDay + "_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                            }
                            else
                            {
                                strFileName = args[3] + "_" + args[1] + "_" + subString + ".txt";
                            }
                        }
                        else
                        {
                            // Without a barcode this mode gives the same names as the first mode.
                            if (iniFile.getUseDateAndTimeInformation() == "T")
                            {
                                strFileName = args[1] + "_" + subString + "_" + dt.strYear + dt.strMonth + dt.strDay + "_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                            }
                            else
                            {
                                strFileName = args[1] + "_" + subString + ".txt";
                            }
                        }

                        if (args[1] == "PASS")
                        {
                            fi.CopyTo(p_Path + "\\" + strFileName, true);
                        }
                        else if (args[1] == "FAIL")
                        {
                            fi.CopyTo(p_Path + "\\" + strFileName, true);
                        }
                        return true;
                    }
                }

                // Third mode, with no result in the name; it also takes a header flag that is
                // neither "T" nor "F", such as a missing key.
                if (iniFile.getAddPassFailHeader() != "T")
                {
                    strFileName = fi.Name;
                    String subString = fi.Name.Substring(0, fi.Name.LastIndexOf("."));

                    if (args.Length >= 4)
                    {
                        if (iniFile.getUseDateAndTimeInformation() == "T")
                        {
                            // Example: B_ptool_testlog_YYYYMMDD_hhmmss.txt, or ptool_testlog.txt
                            // without barcode and date info.
                            strFileName = args[3] + "_" + subString + "_" + dt.strYear + dt.strMonth + dt.strDay + "_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                        }
                        else
                        {
                            strFileName = args[3] + "_" + subString + ".txt";
                        }
                    }
                    else
                    {
                        if (iniFile.getUseDateAndTimeInformation() == "T")
                        {
                            strFileName = subString + "_" + dt.strYear + dt.strMonth + dt.strDay + "_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                        }
                        else
                        {
                            strFileName = subString + ".txt";
                        }
                    }

                    // Without barcode and date info in the working directory the log is already its
                    // own target.
                    if (p_Path + "\\" + strFileName == fi.Directory + "\\" + fi.Name)
                        return false;
                    fi.CopyTo(p_Path + "\\" + strFileName, true);
                }
            }
            else if (p_Type == "CSV")
            {
                // No copy is made when the target is the working directory itself, as when no
                // folder flag adds a part to the default root; the comparison is case-sensitive.
                if (String.Compare(p_Path, Directory.GetCurrentDirectory()) != 0)
                {
                    strFileName = fi.Name;
                    String subString = fi.Name.Substring(0, fi.Name.LastIndexOf("."));

                    if (iniFile.getUseDateAndTimeInformation() != "T")
                    {
                        // Drops the last 16 characters of the stem: for a stem
                        // name_YYYYMMDD_hhmmss they are "_YYYYMMDD_hhmmss", leaving "name"; a stem
                        // shorter than 16 characters throws ArgumentOutOfRangeException.
                        subString = subString.Substring(0, subString.Length - 16);
                    }

                    // With date info on, the CSV keeps its original name; no barcode or result is
                    // added.
                    subString += ".csv";

                    fi.CopyTo(p_Path + "\\" + subString, true);
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the root the same way HandleMainStoreFileProcess does, so created folders match
        /// the paths built later; always returns 0.
        /// </summary>
        public static int CreateNeededFolder(DateAndTimeStruct dt, ReadINI iniFile, string[] args)
        {
            if (iniFile.getUseCustomizedPath() == "T")
            {
                CreateCustomizedPathFolder(dt, iniFile, args);
            }
            else
            {
                CreateLocalPathFolder(dt, iniFile, args);
            }
            return 0;
        }
        /// <summary>
        /// With the date folder flag on, creates the dated folder (or just the root, when date info
        /// is off) before the PASS/FAIL tree below it.
        /// </summary>
        public static int CreateCustomizedPathFolder(DateAndTimeStruct dt, ReadINI iniFile, string[] args)
        {
            string strTemp;
            string tmpPath;

            if (iniFile.getCreateDateFolder() == "T")
            {
                strTemp = iniFile.getLogCSVFilePath();

                if (iniFile.getUseDateAndTimeInformation() == "T")
                {
                    strTemp = strTemp + "\\" + dt.strYear + "-" + dt.strMonth + "-" + dt.strDay;
                }

                // CreateDirectory also creates missing parent folders.
                if (Directory.Exists(strTemp) == false)
                {
                    Directory.CreateDirectory(strTemp);
                }

                tmpPath = strTemp;
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);
            }
            else
            {
                // No folder is created for the root here; the getter has already switched to the
                // working directory if the configured one is missing.
                tmpPath = iniFile.getLogCSVFilePath();
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);
            }

            return 0;
        }
        /// <summary>
        /// Same steps as the customized case, rooted at the working directory.
        /// </summary>
        public static int CreateLocalPathFolder(DateAndTimeStruct dt, ReadINI iniFile, string[] args)
        {
            string strTemp;
            string tmpPath;

            if (iniFile.getCreateDateFolder() == "T")
            {
                strTemp = Directory.GetCurrentDirectory();

                if (iniFile.getUseDateAndTimeInformation() == "T")
                {
                    strTemp = strTemp + "\\" + dt.strYear + "-" + dt.strMonth + "-" + dt.strDay;
                }

                if (Directory.Exists(strTemp) == false)
                {
                    Directory.CreateDirectory(strTemp);
                }

                tmpPath = strTemp;
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);
            }
            else
            {
                tmpPath = Directory.GetCurrentDirectory();
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);
            }
            return 0;
        }
        /// <summary>
        /// Creates the PASS/FAIL tree under tmpPath, applying the same flag tests as
        /// AddPassFailPath, AddLogCSVPath and AddBarcodePath; always returns 0.
        /// </summary>
        public static int CreatePassFailLogCsvFolder(ReadINI iniFile, string tmpPath, string[] args)
        {
            string PASSPath = tmpPath + "\\" + "PASS";
            string FAILPath = tmpPath + "\\" + "FAIL";

            string PASSLOGPath = PASSPath + "\\" + "Log";
            string FAILLOGPath = FAILPath + "\\" + "Log";

            string PASSCSVPath = PASSPath + "\\" + "CSV";
            string FAILCSVPath = FAILPath + "\\" + "CSV";

            string PASSLOGCSVBarcodePath = "";
            string FAILLOGCSVBarcodePath = "";

            // The barcode path is only set under the folder of the current result; the other one
            // stays the plain PASS or FAIL folder.
            if ((args.Length >= 4) && (args[1] == "PASS"))
            {
                PASSLOGCSVBarcodePath = PASSPath + "\\" + args[3];
            }
            else
            {
                PASSLOGCSVBarcodePath = PASSPath;
            }

            if ((args.Length >= 4) && (args[1] == "FAIL"))
            {
                FAILLOGCSVBarcodePath = FAILPath + "\\" + args[3];
            }
            else
            {
                FAILLOGCSVBarcodePath = FAILPath;
            }

            // Both PASS and FAIL are created whatever the result, so each run leaves both folders
            // in place.
            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if (Directory.Exists(PASSPath) == false)
                {
                    Directory.CreateDirectory(PASSPath);
                }
                if (Directory.Exists(FAILPath) == false)
                {
                    Directory.CreateDirectory(FAILPath);
                }
            }

            // Log and CSV subfolders are made under both PASS and FAIL.
            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if (iniFile.getCreateLogCSVFolderInPassFailFolder() == "T")
                {
                    if (Directory.Exists(PASSLOGPath) == false)
                    {
                        Directory.CreateDirectory(PASSLOGPath);
                    }
                    if (Directory.Exists(FAILLOGPath) == false)
                    {
                        Directory.CreateDirectory(FAILLOGPath);
                    }
                    if (Directory.Exists(PASSCSVPath) == false)
                    {
                        Directory.CreateDirectory(PASSCSVPath);
                    }
                    if (Directory.Exists(FAILCSVPath) == false)
                    {
                        Directory.CreateDirectory(FAILCSVPath);
                    }
                }
            }

            // Barcode folders need Log/CSV folders exactly "F" and are made only for the current
            // result, matching AddBarcodePath.
            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if (iniFile.getCreateLogCSVFolderInPassFailFolder() == "F")
                {
                    if (iniFile.getCreateBarcodeFolderInPassFailFolder() == "T")
                    {
                        if ((args.Length >= 4) && (args[1] == "PASS"))
                        {
                            if (Directory.Exists(PASSLOGCSVBarcodePath) == false)
                            {
                                Directory.CreateDirectory(PASSLOGCSVBarcodePath);
                            }
                        }

                        if ((args.Length >= 4) && (args[1] == "FAIL"))
                        {
                            if (Directory.Exists(FAILLOGCSVBarcodePath) == false)
                            {
                                Directory.CreateDirectory(FAILLOGCSVBarcodePath);
                            }
                        }
                    }
                }
            }

            return 0;
        }
    }
}
